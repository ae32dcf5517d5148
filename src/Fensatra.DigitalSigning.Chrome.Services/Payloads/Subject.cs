/*
 * Holds the subject fields shown for a listed certificate; Name comes from the certificate's
 * common name.
 */
namespace Fensatra.DigitalSigning.Chrome.Services.Payloads
{
    public class Subject
    {
        public string State { get; set; }
        public string Email { get; set; }
        public string Country { get; set; }
        public string Name { get; set; }
        public string CompanyName { get; set; }
    }
}
