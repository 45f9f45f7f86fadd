namespace SYLELIN.Core.DataAccess.ZDB
{
    /// <summary>The data-access form of a patient; only its gender values are used here.</summary>
    public class Patient
    {
        public enum Gender_
        {
            Male,
            Female,
            Other,
            Unknown,
        }
    }
}
