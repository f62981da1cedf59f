namespace Talderia.Dorsavan.Main.Licence
{
    /// <summary>
    /// What the activation sends to the licensing service along with the current licence number.
    /// </summary>
    public class ActivateModel
    {
        public string Email { get; set; }
        public string NameAndSurname { get; set; }
        public string Company { get; set; }
    }
}
