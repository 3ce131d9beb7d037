namespace Licensing
{
    /// <summary>
    /// Body of a licensing-service request, built from the stored LicenseDocument: its customer
    /// metadata and the serial of each license instance.
    /// </summary>
    public class ActivationRequest
    {
        public CustomerInfo Customer { get; set; }

        public CustomerToken[] Serials { get; set; }
    }
}
