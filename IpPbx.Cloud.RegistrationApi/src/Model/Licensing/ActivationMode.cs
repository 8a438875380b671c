namespace IpPbx.Cloud.RegistrationApi.Model.Licensing
{
  /// <summary>
  /// Mode of the activation
  /// </summary>
  public enum ActivationMode
  {
    /// <summary>
    /// Values are explicit so the stored or serialized numbers stay fixed if members are reordered.
    /// </summary>
    Standard = 0,
    Evaluation = 1,
    TrustworthyConnection = 2,
    Development = 3,
    VelvodexOn = 4,
  }
}
