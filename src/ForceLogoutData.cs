/// <summary>
/// Payload of the device-forceLogout socket event; field names match the server's JSON keys.
/// </summary>
[System.Serializable]
public class ForceLogoutData
{
    public bool forceLogout;
    public string message;
}
