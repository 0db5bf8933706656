/*
 * Holds a certificate's name and serial number, both empty strings by default.
 */
namespace com.quasato.bean
{
    public class Certificate
    {
        public string certificateName { get; set; } = string.Empty;
        public string serialNumber { get; set; } = string.Empty;
    }
}
