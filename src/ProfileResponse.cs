/// <summary>
/// Answer of api/users/profile. JsonUtility maps fields by name, so these names must match the
/// server's JSON keys.
/// </summary>
[System.Serializable]
public class ProfileResponse
{
    public ProfileData data;
}

[System.Serializable]
public class ProfileData
{
    public ProfileUser user;
}

[System.Serializable]
public class ProfileUser
{
    public string acnumber;
    public int coins;
}
