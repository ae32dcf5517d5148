/*
 * Looks up certificates in the current user's personal store and uses the injected ICertValidator
 * set to decide which ones the given user may sign with. GetCertById finds one certificate by
 * serial number and runs every validator, whatever its tier. It throws if the certificate is
 * missing or fails a check. GetAllSigningCertificates checks each certificate in two passes:
 * first-tier validators decide whether it belongs to the user at all, and second-tier validators
 * sort it into the usable list or the error list. Both methods share CertLocations and
 * IsValidForSigning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Services
{
    public class CertificateService : ICertificateService
    {
        private readonly ILogger _logger;
        public readonly IEnumerable<ICertValidator> _userCertValidators;

        /// <summary>
        /// Lists the stores to search, in order. Only the current user's personal store is listed,
        /// so adding an entry widens both lookup methods.
        /// </summary>
        private static readonly List<(StoreName storename, StoreLocation storelocation)> CertLocations = new List<(StoreName storename, StoreLocation storelocation)>
        {
            (StoreName.My, StoreLocation.CurrentUser)
        };

        public CertificateService(
            ILogger<CertificateService> logger,
            IEnumerable<ICertValidator> certValidators)
        {
            _logger = logger;
            _userCertValidators = certValidators;
        }

        /// <summary>
        /// Returns the first certificate whose serial number matches, searching CertLocations in
        /// order. A blank serial throws ArgumentException, and a plain Exception is thrown when
        /// nothing matches or any validator of either tier fails.
        /// </summary>
        public X509Certificate2 GetCertById(string serialNumber, UserInfo userInfo)
        {
            if(string.IsNullOrWhiteSpace(serialNumber))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(serialNumber));

            (X509Certificate2 certificate, CertificateDetails details) result = (null, null);

            foreach (var (storename, storelocation) in CertLocations)
            {
                using var store = new X509Store(storename, storelocation);
                store.Open(OpenFlags.ReadOnly);

                // here we pass false for validOnly - so that we can find certs that might be valid for other reasons (eg yet to become valid)
                var certCollection = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);

                // Only the first match is used, and the loop stops there, so later stores are not
                // searched.
                if (certCollection.Count > 0)
                {
                    result.certificate = certCollection[0];
                    break;
                }
            }

            // cert with passed serial number not found
            if (result.certificate == null)
            {
                throw new Exception($"Certificate with serial number {serialNumber} not found");
            }

            result.details = new CertificateDetails(result.certificate);
            // The tier is null here, so every validator runs and any single failure rejects the
            // certificate.
            var validationResult = IsValidForSigning(result.details, userInfo);
            if (!validationResult)
            {
                throw new Exception(
                    $"Certificate with serial number {serialNumber} is not valid for signing or is not valid for use by this user");
            }

            _logger.LogInformation($"Certificate with serial number {serialNumber} found");
            return result.certificate;
        }


        /// <summary>
        /// Certificates that fail the first tier are dropped without any report. Those that pass
        /// are split by the second tier into usable certificates and error entries.
        /// </summary>
        public ListCertificatesResponse GetAllSigningCertificates(UserInfo userInfo)
        {
            if (userInfo == null) throw new ArgumentNullException(nameof(userInfo));

            var certforUser = new List<CertInfo>();
            var certErrorsForUser = new List<CertificateError>();
            foreach (var (storename, storelocation) in CertLocations)
            {
                using var store = new X509Store(storename, storelocation);
                store.Open(OpenFlags.ReadOnly);

                foreach (var cert in store.Certificates)
                {
                    // A certificate that throws while it is decoded or validated is logged and
                    // skipped, so one bad entry never aborts the listing.
                    try
                    {
                        var certificateDetails = new CertificateDetails(cert);

                        // First-tier validators, such as the ABN, gatekeeper and key usage checks,
                        // decide whether the certificate is meant for this user at all.
                        var mustMatchValidation = IsValidForSigning(certificateDetails, userInfo, ValidatorTier.First);
                        if (!mustMatchValidation)
                        {
                            continue; // this certificate wasn't meant for this user
                        }

                        var validation = IsValidForSigning(certificateDetails, userInfo, ValidatorTier.Second);
                        if (validation)
                        {
                            certforUser.Add(GetFormattedCert(certificateDetails));
                        }
                        else
                        {
                            // The error entry carries the serial number and the Errors of the
                            // merged second-tier result.
                            certErrorsForUser.Add(new CertificateError
                            {
                                CertificateSerialNumber = certificateDetails.Identifier.SerialNumber,
                                ValidationErrors = validation.Errors
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning("Failed to decode/validate certificate. Skipping certificate. Message was: {exMessage}", ex.Message);
                        continue;
                    }
                }
            }

            // An empty result is only logged as a warning; the caller still gets empty lists, not
            // an exception.
            if (certforUser.Count == 0)
            {
                _logger.LogWarning("No valid signing certificates found.");
            }
            else
            {
                _logger.LogInformation($"Found {certforUser.Count} valid signing certificate/s");
            }

            return new ListCertificatesResponse
            {
                Certificates = certforUser,
                CertificateErrors = certErrorsForUser

            };
        }

        private CertInfo GetFormattedCert(CertificateDetails certificate) => new CertInfo
        {
            CertIdentifier = new CertIdentifier
            {
                SerialNumber = certificate.Identifier.SerialNumber
            },
            Issuer = new Issuer
            {
                Name = certificate.Issuer.Name
            },
            NotAfter = certificate.ValidToUtc,
            NotBefore = certificate.ValidFromUtc,
            Subject = new Subject
            {
                Country = certificate.Subject.Country,
                CompanyName = certificate.Subject.CompanyName,
                Email = certificate.Subject.Email,
                Name = certificate.Subject.CommonName,
                State = certificate.Subject.State
            },
            TokenType = TokenKindEnum.Soft
        };

        /// <summary>
        /// Runs the validators of the given tier, or all of them when the tier is null, and folds
        /// their results into one with Merge, starting from Valid(). Every matching validator runs
        /// even after one fails. If no validator matches, the result stays Valid.
        /// </summary>
        private ValidationResult IsValidForSigning(
            CertificateDetails cert,
            UserInfo userInfo,
            ValidatorTier? validatorTier = null)
        {
            return _userCertValidators
             .Where(x => validatorTier == null || x.ValidatorTier == validatorTier)
             .Select(x => x.IsValid(cert, userInfo))
             .Aggregate(
                    ValidationResult.Valid(),
                    (result, current) => result.Merge(current)
                );
        }
    }
}
