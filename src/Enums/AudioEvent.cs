namespace CatCafe.Enums
{
	/// <summary>
	/// Sound effects the audio manager plays. NONE comes first, so an unset sound field plays nothing.
	/// </summary>
	public enum AudioEvent
	{
		NONE,
		BasicButtonClick,
		SwooshIn,
		SwooshOut,
		SlideInShort,
		SlideOutShort,
		SlideInLong,
		SlideOutLong,
		CameraWhirr,
		CameraSnap,
		CustomerEnter,
		CustomerExit,
		GirlHappy,
		GirlNotHappy,
		CatNoise,
		NewCat,
		UpgradeCat,
		LevelUp,
		GoalSuccess,
		CollectSC,
		CollectTokens,
		CollectHC,
		CollectXP,
		CollectHearts,
		CollectItem,
		MinigameSuccess,
		MinigameCorrectAction,
		MinigameIncorrectAction,
		MinigameBlender,
		MinigameSalad,
		MakeCoffee,
		StirringSugar,
		Scrubbing,
		Grooming,
		StartDeliveryBasket,
		DeliveryOpenBasket,
		DeliveryCardCollection,
		NextDeliveryItem,
		TakeOutCustomisation,
		DropCustomisation,
		RecycleFurniture,
		TakeOutCat
	}
}
