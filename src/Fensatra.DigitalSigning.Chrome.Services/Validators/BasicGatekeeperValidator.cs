/*
 * First-tier check that the certificate's issuer name matches a supported gatekeeper. The list
 * comes from the user when it has entries and from Settings.Gatekeepers otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using Fensatra.DigitalSigning.Chrome.Services.Configurations;
using Fensatra.DigitalSigning.Chrome.Services.Interfaces;
using Fensatra.DigitalSigning.Chrome.Services.Models;
using Fensatra.DigitalSigning.Chrome.Services.Payloads;

namespace Fensatra.DigitalSigning.Chrome.Services.Validators
{
    public class BasicGatekeeperValidator : ICertValidator
    {
        /// <summary>
        /// An absent Settings value or Gatekeepers list becomes an empty sequence. In that case
        /// every certificate is rejected unless the user supplies a list of its own.
        /// </summary>
        private readonly IEnumerable<string> _supportedGatekeepers;
        public ValidatorTier ValidatorTier => ValidatorTier.First;

        public BasicGatekeeperValidator(IOptions<Settings> configuration)
        {
            var gatekeepers = configuration.Value?.Gatekeepers;
            _supportedGatekeepers = gatekeepers ?? Enumerable.Empty<string>();
        }

        public ValidationResult IsValid(CertificateDetails certificate, UserInfo userInfo)
        {
            if (certificate == null) throw new ArgumentNullException(nameof(certificate));

            if (string.IsNullOrWhiteSpace(certificate.Issuer.Name))
            {
                return ValidationResult.Invalid("No gatekeeper from certificate found");
            }

            // apply trim to ensure we aren't tripped up by whitespace condition
            var issuingOrganisation = certificate.Issuer.Name.Trim();

            // if the user doesn't specify a supported gatekeeper the general set in config is used
            var supportedGatekeepers =
                userInfo.SupportedGatekeepers == null || !userInfo.SupportedGatekeepers.Any()
                    ? _supportedGatekeepers
                    : userInfo.SupportedGatekeepers;

            // The user's list replaces the configured one rather than adding to it. Both sides are
            // trimmed and compared ignoring case, so a configured " Gate One " matches the issuer
            // "gate one".
            if (!supportedGatekeepers.Any(gatekeeper => gatekeeper.Trim().Equals(issuingOrganisation, StringComparison.OrdinalIgnoreCase)))
            {
                return ValidationResult.Invalid("Unsupported gatekeeper");
            }

            return ValidationResult.Valid();
        }
    }
}
