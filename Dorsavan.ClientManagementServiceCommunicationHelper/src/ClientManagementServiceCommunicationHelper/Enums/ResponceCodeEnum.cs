namespace Dorsavan.ClientManagementServiceCommunicationHelper.Enums
{
  /// <summary>
  /// Result codes of ClientManagementServiceCommunicationHelper.
  /// </summary>
  public enum ResponceCodeEnum
  {
    OK = 0,
    /// <summary>
    /// NewComunicationSecurity: a communication password is stored already.
    /// </summary>
    ERR_SMS_PASSWORD_ILLEGAL_VALUE = 21
  }
}
