/// <summary>
/// Per-game user record with typed public data, status flags, timestamps and a save sequence
/// number.
/// </summary>
public class UserGame<TPublicData>
{
	public uint id;
	public bool maintenance;
	public TPublicData @public;
	public bool reset;
	public string sponsor_parent_id;
	public uint created_on;
	public uint updated_on;
	public bool gdpr_acceptance;
	public uint save_seq;
}
