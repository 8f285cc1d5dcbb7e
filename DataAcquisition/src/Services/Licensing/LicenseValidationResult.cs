namespace DataAcquisition.Services.Licensing
{
    /// <summary>
    /// Outcome of a licence operation; the message is shown to the user in both cases.
    /// </summary>
    public class LicenseValidationResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; } = "";
    }
}
