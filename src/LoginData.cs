/// <summary>
/// The session GS keeps in memory; field names follow the JSON that SaveLoginData writes.
/// </summary>
[System.Serializable]
public class LoginData
{
    public string email;
    public string token;
}
