namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The place holders of a dynamic form field; the number is the place holder's control ID.
    /// </summary>
    public enum PlaceHolders
    {
        Label,
        Validator,
        Control
    }
}
