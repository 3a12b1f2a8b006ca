/// <summary>
/// Plain user record: ID, username, email, flags and created and updated timestamps.
/// </summary>
public class User
{
	public string id;
	public string username;
	public string email;
	public bool maintenance;
	public uint created_on;
	public uint updated_on;

	public bool emailVerified;
}
