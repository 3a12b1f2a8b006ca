namespace CatCafe.Enums
{
	/// <summary>
	/// Animation states an animator maps to pose lists. Idle comes first, so an animator that has not been
	/// given a mode reads Idle.
	/// </summary>
	public enum AnimationMode
	{
		Idle,
		Walking,
		Running,
		Sitting_Floor,
		Sitting_Couch,
		Scratching,
		Unsure,
		Sleeping,
		Hiding,
		Sneaking,
		Jumping_Up,
		Jumping_Down,
		Dragging,
		Carrying,
		Sad,
		Waiting,
		Wait_No_Pre,
		Stand_Look_Down,
		Floor_Sit_Look_Down,
		Chair_Sit_Look_Down,
		Entering,
		Leaving,
		Excited,
		Laughing,
		Conversing,
		Interacting,
		Interacting_Kitten_A,
		Interacting_Kitten_B,
		Interacting_Kitten_C,
		WaitForKitten,
		PerfectMatch,
		NormalMatch,
		Forming,
		Unforming
	}
}
