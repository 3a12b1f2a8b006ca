/*
 * Registers everything the main scene's dependency container hands out, in four groups run by
 * InstallBindings: existing scene components taken from inspector fields, manager classes, UI
 * controller classes, and factories that copy prefabs. Two steps act at install time: the
 * StartableManager component lookup and the DLCManager resolve. All other steps only register
 * bindings, and objects are built when first asked for, or when installing ends for the bindings
 * marked NonLazy. Single-instance bindings mean every consumer of a type shares one object for the
 * scene's lifetime. Factory bindings instead yield a new, injected object on each Create call, so
 * a prefab copy can receive the scene's managers.
 */
using UnityEngine;
using Zenject;
using CatCafe.AI;
using CatCafe.Animators;
using CatCafe.Audio;
using CatCafe.Behaviours;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Behaviours.Environment;
using CatCafe.CameraControl;
using CatCafe.Goal;
using CatCafe.Hub;
using CatCafe.Managers;
using CatCafe.Navigation;
using CatCafe.UI;
using CatCafe.UI.Canvases;
using CatCafe.UI.CatInfo;
using CatCafe.UI.CatInventory;
using CatCafe.UI.CustomScrollRect;
using CatCafe.UI.Delivery;
using CatCafe.UI.Effects;
using CatCafe.UI.Goal;
using CatCafe.UI.InGameEvent;
using CatCafe.UI.InputBlocking;
using CatCafe.UI.Minigame;
using CatCafe.UI.ModalDialogue;
using CatCafe.UI.Panel;
using CatCafe.UI.Shelf;
using CatCafe.UI.ToolTip;
using CatCafe.UIControllers;
using Runaway.Extensions.Managers;

namespace CatCafe.Injection
{
    /// <summary>
    /// Bindings for the main scene: its managers and UI controllers as single instances, the scene
    /// objects they ask for, and one factory per prefab the scene makes copies of. The managers
    /// that tick are bound with their interfaces so the scene context ticks them.
    /// </summary>
    public class MainInstaller : MonoInstaller<MainInstaller>
    {
        /// <summary>
        /// Components already placed in the scene and assigned in the inspector.
        /// InstallSceneObjects binds whatever value each field holds. Nothing is searched for or
        /// created in place of an unassigned field.
        /// </summary>
        [Header("Scene")]
        public GameManager GameManager;
        public ErrorHandlerManager ErrorHandlerManager;
        public SupportManager SupportManager;
        public DebugCommands DebugCommands;
        public WorldBounds WorldBounds;
        public WaitingAreaBounds WaitingAreaBounds;
        public CameraBounds CameraBounds;
        public FurnitureBounds FurnitureBounds;
        public NavigationGrid NavigationGrid;
        public ExpansionDefinitions ExpansionDefinitions;
        public DoorBehaviour DoorBehaviour;
        public FurnitureRoot FurnitureRoot;
        public HintsRoot HintsRoot;
        public SoftGuidance SoftGuidance;
        public DragHint DragHint;
        public RecycleArea RecycleArea;
        public DeliveryFeedback DeliveryFeedback;
        public VIPTraitUnlockFeedback VIPTraitUnlockFeedback;
        public CollectableCanvas CollectableCanvas;
        public FloatyTextCanvas FloatyTextCanvas;
        public StatusPanel StatusPanel;
        public MenuBarPanel MenuBarPanel;
        public ToDoButtonDisplay ToDoButtonDisplay;
        public CloseAllWindowsContainer CloseAllWindowsContainer;
        public CloseAllTooltipsContainer CloseAllTooltipsContainer;
        public CurrencyTooltip CurrencyTooltip;
        public ModalDialogueContainer ModalDialogueContainer;
        public CatInfoContainer CatInfoContainer;
        public CatInventoryContainer CatInventoryContainer;
        public CatSelectionScrollContainer CatSelectionScrollContainer;
        public FurnitureScrollContainer FurnitureScrollContainer;
        public DeliveryContainer DeliveryContainer;
        public DeliveryRewardContainer DeliveryRewardContainer;
        public MinigameContainer MinigameContainer;
        public ShopUI ShopUI;
        public ShopCardInformationUI ShopCardInformationUI;
        public ObdevikClubMembershipPanel ObdevikClubMembershipPanel;
        public GoalNotificationContainer GoalNotificationContainer;
        public TutorialUIContainer TutorialUIContainer;

        /// <summary>
        /// Prefab assets rather than scene objects. None of them is bound itself; each only serves
        /// as the template of the factory bound to its type in InstallFactories.
        /// </summary>
        [Header("World prefabs")]
        public CatBehaviour CatBehaviourPrefab;
        public KittenBehaviour KittenBehaviourPrefab;
        public CustomerBehaviour CustomerBehaviourPrefab;
        public FurnitureBehaviour FurnitureBehaviourPrefab;
        public InteractiveFurnitureBehaviour InteractiveFurnitureBehaviourPrefab;
        public FurnitureInteraction FurnitureInteractionPrefab;
        public CustomisablePreview CustomisablePreviewPrefab;
        public CollectibleBehaviour CollectibleBehaviourPrefab;
        public GhostCollectibleBehaviour GhostCollectibleBehaviourPrefab;
        public MinigameInitiator MinigameInitiatorPrefab;
        public ThoughtBubble ThoughtBubblePrefab;
        public VIPThoughtBubble VIPThoughtBubblePrefab;
        public ShadowBehaviour ShadowBehaviourPrefab;
        public PriceTag PriceTagPrefab;
        public CellBehaviour CellBehaviourPrefab;
        public AudioChannel AudioChannelPrefab;

        /// <summary>
        /// Templates for the UI factories. The HighlightedReward and RewardItem prefabs back
        /// factories bound with identifiers, so those two can only be reached by asking for their
        /// ids.
        /// </summary>
        [Header("UI prefabs")]
        public InputBlocker InputBlockerPanelPrefab;
        public FloatyTextBehaviour FloatyTextBehaviourPrefab;
        public CustomerNote CustomerNotePrefab;
        public DeliverySlot DeliverySlotPrefab;
        public DeliverySlotPlaceHolder DeliverySlotPlaceHolderPrefab;
        public DeliveryContentsInfo DeliveryContentsInfoPrefab;
        public DeliveryRewardCard DeliveryRewardCardPrefab;
        public ScrollRectCard ScrollRectCardPrefab;
        public CatCard CatCardPrefab;
        public FurnitureCard FurnitureCardPrefab;
        public CatInventoryCards CatInventoryCardsPrefab;
        public CatLevelUpRequirement CatLevelUpRequirementPrefab;
        public GoalCardBase GoalCardBasePrefab;
        public ShopCard ShopCardPrefab;
        public ShopCardComplex ShopCardComplexPrefab;
        public ShopRow ShopRowPrefab;
        public PackContentItemUI PackContentItemUIPrefab;
        public PurchaseItem PurchaseItemPrefab;
        public PurchasedShopPack PurchasedShopPackPrefab;
        public HighlightedReward HighlightedRewardPrefab;
        public RewardItem RewardItemPrefab;
        public NewsItem NewsItemPrefab;
        public ShelfGame ShelfGamePrefab;

        /// <summary>
        /// Templates for the minigame factories. ThrowableTreatPlatform sits in this group too and
        /// gets a factory of its own, like each minigame.
        /// </summary>
        [Header("Minigame prefabs")]
        public MinigameBrushCat MinigameBrushCatPrefab;
        public MinigameCatToy MinigameCatToyPrefab;
        public MinigameCleanPawPrints MinigameCleanPawPrintsPrefab;
        public MinigameCleanCoffee MinigameCleanCoffeePrefab;
        public MinigameGiveCatTreat MinigameGiveCatTreatPrefab;
        public MinigameThrowCatTreat MinigameThrowCatTreatPrefab;
        public ThrowableTreatPlatform ThrowableTreatPlatformPrefab;
        public MinigameOpenCompartments MinigameOpenCompartmentsPrefab;
        public MinigameMakeCoffee MinigameMakeCoffeePrefab;
        public MinigameMakeSalad MinigameMakeSaladPrefab;
        public MinigameMakeSmoothie MinigameMakeSmoothiePrefab;
        public MinigameMakeSundae MinigameMakeSundaePrefab;
        public MinigameMakeWaffles MinigameMakeWafflesPrefab;

        /// <summary>
        /// Zenject calls this once while the scene context installs. For plain registration the
        /// group order does not matter, because bindings are only looked up later when something is
        /// resolved.
        /// </summary>
        public override void InstallBindings()
        {
            InstallSceneObjects();
            // InstallManagers resolves DLCManager while it runs, and none of these four groups
            // binds that type. Whatever binds DLCManager must therefore already be installed
            // before this call, or the resolve fails.
            InstallManagers();
            InstallUIControllers();
            InstallFactories();
        }

        /// <summary>
        /// Binds each inspector-assigned scene object as the single instance of its own concrete
        /// type. Consumers must ask for that exact class, not a base class or an interface it
        /// implements.
        /// </summary>
        private void InstallSceneObjects()
        {
            // Resolving GameManager returns this scene component itself; the container never
            // constructs one. An unassigned GameManager field also makes the StartableManager
            // lookup that follows throw during install.
            Container.BindInstance(GameManager).AsSingle();

            // The StartableManager must be a component on the GameManager object, or null gets
            // bound.
            Container.BindInstance(GameManager.GetComponent<StartableManager>()).AsSingle();

            // The remaining scene objects follow the same pattern. Their order here has no effect
            // on what gets injected where.
            Container.BindInstance(ErrorHandlerManager).AsSingle();
            Container.BindInstance(SupportManager).AsSingle();
            Container.BindInstance(DebugCommands).AsSingle();
            Container.BindInstance(WorldBounds).AsSingle();
            Container.BindInstance(WaitingAreaBounds).AsSingle();
            Container.BindInstance(CameraBounds).AsSingle();
            Container.BindInstance(FurnitureBounds).AsSingle();
            Container.BindInstance(NavigationGrid).AsSingle();
            Container.BindInstance(ExpansionDefinitions).AsSingle();
            Container.BindInstance(DoorBehaviour).AsSingle();
            Container.BindInstance(FurnitureRoot).AsSingle();
            Container.BindInstance(HintsRoot).AsSingle();
            Container.BindInstance(SoftGuidance).AsSingle();
            Container.BindInstance(DragHint).AsSingle();
            Container.BindInstance(RecycleArea).AsSingle();
            Container.BindInstance(DeliveryFeedback).AsSingle();
            Container.BindInstance(VIPTraitUnlockFeedback).AsSingle();
            Container.BindInstance(CollectableCanvas).AsSingle();
            Container.BindInstance(FloatyTextCanvas).AsSingle();
            Container.BindInstance(StatusPanel).AsSingle();
            Container.BindInstance(MenuBarPanel).AsSingle();
            Container.BindInstance(ToDoButtonDisplay).AsSingle();
            Container.BindInstance(CloseAllWindowsContainer).AsSingle();
            Container.BindInstance(CloseAllTooltipsContainer).AsSingle();
            Container.BindInstance(CurrencyTooltip).AsSingle();
            Container.BindInstance(ModalDialogueContainer).AsSingle();
            Container.BindInstance(CatInfoContainer).AsSingle();
            Container.BindInstance(CatInventoryContainer).AsSingle();
            Container.BindInstance(CatSelectionScrollContainer).AsSingle();
            Container.BindInstance(FurnitureScrollContainer).AsSingle();
            Container.BindInstance(DeliveryContainer).AsSingle();
            Container.BindInstance(DeliveryRewardContainer).AsSingle();
            Container.BindInstance(MinigameContainer).AsSingle();
            Container.BindInstance(ShopUI).AsSingle();
            Container.BindInstance(ShopCardInformationUI).AsSingle();
            Container.BindInstance(ObdevikClubMembershipPanel).AsSingle();
            Container.BindInstance(GoalNotificationContainer).AsSingle();
            Container.BindInstance(TutorialUIContainer).AsSingle();
        }

        /// <summary>
        /// Registers the scene's managers. The ones bound FromNew are plain classes that the
        /// container constructs itself, filling constructor parameters from this container and its
        /// parents. Each one's dependencies must therefore be bound somewhere by the time it is
        /// first resolved.
        /// </summary>
        private void InstallManagers()
        {
            // Ticked by the scene context once the StartableManager unpauses it at game start.
            Container.BindInterfacesAndSelfTo<CatManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<CustomerManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<DeliveryManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<IGEventManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<InteractionManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<MiniInteractionManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<MinigameManager>().AsSingle();
            // These managers are bound to their interfaces as well, so any of them can be injected
            // through an interface it implements. The managers below can be injected only by their
            // own class.
            Container.BindInterfacesAndSelfTo<VIPManager>().AsSingle();

            // The project context binds an InventoryManager too, but it needs this scene's managers,
            // so the scene makes its own.
            Container.Bind<InventoryManager>().FromNew().AsSingle();

            // From here on, each manager is bound to its own type alone. Any IInitializable,
            // ITickable or IDisposable such a class might implement is not registered, so the
            // scene kernel would not call those methods on it.
            Container.Bind<AudioManager>().FromNew().AsSingle();
            Container.Bind<CollectibleManager>().FromNew().AsSingle();
            Container.Bind<CurrencyFeedbackManager>().FromNew().AsSingle();
            Container.Bind<EnvironmentCustomisationManager>().FromNew().AsSingle();
            Container.Bind<ExpansionManager>().FromNew().AsSingle();
            Container.Bind<FCMManager>().FromNew().AsSingle();
            Container.Bind<FurnitureManager>().FromNew().AsSingle();
            Container.Bind<GamePauseManager>().FromNew().AsSingle();
            Container.Bind<GoalCreator>().FromNew().AsSingle();
            Container.Bind<GoalManager>().FromNew().AsSingle();
            Container.Bind<HintsManager>().FromNew().AsSingle();
            Container.Bind<IAPManager>().FromNew().AsSingle();
            // InputBlockerManager is one shared instance. The InputBlocker panels themselves come
            // from the factory in InstallFactories, one new panel per Create call.
            Container.Bind<InputBlockerManager>().FromNew().AsSingle();
            // Besides this injected instance, ItemManager has static members, such as
            // _currencyPrefixLookup and GetItemTypeForID, that PlayerLevelUpRewardDisplayable
            // reads directly without going through the container.
            Container.Bind<ItemManager>().FromNew().AsSingle();
            Container.Bind<ItemSelectionScrollViewManager>().FromNew().AsSingle();
            Container.Bind<LogHandlerManager>().FromNew().AsSingle();
            Container.Bind<MailboxManager>().FromNew().AsSingle();
            Container.Bind<MenuManager>().FromNew().AsSingle();
            Container.Bind<MinigameInitiatorManager>().FromNew().AsSingle();
            Container.Bind<ModalDialogueManager>().FromNew().AsSingle();
            Container.Bind<NavigationManager>().FromNew().AsSingle();
            // NonLazy builds this manager as soon as installing finishes, even if nothing injects
            // it. The other single bindings wait for their first consumer, and one that nothing
            // ever asks for is never built.
            Container.Bind<NewsManager>().FromNew().AsSingle().NonLazy();
            Container.Bind<PartLookupManager>().FromNew().AsSingle();
            Container.Bind<PushNotificationManager>().FromNew().AsSingle();
            // Built eagerly when installing finishes, just as NewsManager above.
            Container.Bind<RatePromptManager>().FromNew().AsSingle().NonLazy();
            // PlayerLevelUpRewardDisplayable gets its sprites and localisation keys through
            // ResourceManager. Its constructor also takes a DataManager, which this installer does
            // not bind.
            Container.Bind<ResourceManager>().FromNew().AsSingle();
            Container.Bind<ShareIncentiveManager>().FromNew().AsSingle();
            Container.Bind<ShopManager>().FromNew().AsSingle();
            Container.Bind<StartOfGameManager>().FromNew().AsSingle();
            Container.Bind<StatisticsManager>().FromNew().AsSingle();
            Container.Bind<ThoughtBubbleManager>().FromNew().AsSingle();
            Container.Bind<TimeManager>().FromNew().AsSingle();
            // This file imports UnityEngine but not UnityEngine.Video, so this VideoPlayer
            // resolves to a type in one of the other imported namespaces, not to Unity's video
            // component.
            Container.Bind<VideoPlayer>().FromNew().AsSingle();

            // Asset bundles come from the DLC server the platform settings name.
            Container.BindInstance(new AssetBundleManager(Container.Resolve<DLCManager>().DLCAssetBundlesUrl)).AsSingle();
        }

        /// <summary>
        /// Registers the UI controllers the same way as the plain managers: one shared instance
        /// each, built on first request and bound to its own class only.
        /// </summary>
        private void InstallUIControllers()
        {
            Container.Bind<CatInfoController>().FromNew().AsSingle();
            Container.Bind<CatInventoryController>().FromNew().AsSingle();
            Container.Bind<CatScrollViewController>().FromNew().AsSingle();
            Container.Bind<CurrencyTooltipController>().FromNew().AsSingle();
            Container.Bind<DeliveryController>().FromNew().AsSingle();
            Container.Bind<FurnitureScrollViewController>().FromNew().AsSingle();
            Container.Bind<GoalUIController>().FromNew().AsSingle();
            Container.Bind<InputBlockerController>().FromNew().AsSingle();
            Container.Bind<MinigameController>().FromNew().AsSingle();
            Container.Bind<ModalDialogueController>().FromNew().AsSingle();
            Container.Bind<ObdevikClubMemberController>().FromNew().AsSingle();
            Container.Bind<RunawayGameShelfController>().FromNew().AsSingle();
            Container.Bind<ShopController>().FromNew().AsSingle();
            Container.Bind<TooltipController>().FromNew().AsSingle();
            Container.Bind<TutorialUIController>().FromNew().AsSingle();
            Container.Bind<EventUIController>().FromNew().AsSingle();
            Container.Bind<HubUIController>().FromNew().AsSingle();
            Container.Bind<SettingsUIController>().FromNew().AsSingle();
            Container.Bind<SnapshotModeUIController>().FromNew().AsSingle();
            // Nothing asks for the mailbox's dialogue; it hears the mailbox from the start.
            Container.Bind<MailboxUI>().FromNew().AsSingle().NonLazy();
        }

        /// <summary>
        /// Registers one factory per product type. Consumers inject the factory class nested in
        /// each product type, and each call to its Create builds a new, injected product. The
        /// container keeps no single shared instance of any product.
        /// </summary>
        private void InstallFactories()
        {
            // AI
            Container.BindFactory<CatAI, CatAI.Factory>();
            // No construction method is given for these factories, so each Create builds the AI as
            // a plain constructor-injected object rather than copying a prefab.
            Container.BindFactory<CustomerAI, CustomerAI.Factory>();
            Container.BindFactory<CollectibleAI, CollectibleAI.Factory>();
            // The leading type arguments are runtime parameters. KittenAI.Factory.Create takes a
            // KittenAnimator and a KittenBehaviour and hands both to the new KittenAI, together
            // with its bound dependencies.
            Container.BindFactory<KittenAnimator, KittenBehaviour, KittenAI, KittenAI.Factory>();

            // World
            Container.BindFactory<CatBehaviour, CatBehaviour.Factory>().FromComponentInNewPrefab(CatBehaviourPrefab);
            // Each prefab factory instantiates its template, injects the components of the new
            // copy, and returns that copy's component of the bound type.
            Container.BindFactory<KittenBehaviour, KittenBehaviour.Factory>().FromComponentInNewPrefab(KittenBehaviourPrefab);
            Container.BindFactory<CustomerBehaviour, CustomerBehaviour.Factory>().FromComponentInNewPrefab(CustomerBehaviourPrefab);
            Container.BindFactory<FurnitureBehaviour, FurnitureBehaviour.Factory>().FromComponentInNewPrefab(FurnitureBehaviourPrefab);
            Container.BindFactory<InteractiveFurnitureBehaviour, InteractiveFurnitureBehaviour.Factory>().FromComponentInNewPrefab(InteractiveFurnitureBehaviourPrefab);
            Container.BindFactory<FurnitureInteraction, FurnitureInteraction.Factory>().FromComponentInNewPrefab(FurnitureInteractionPrefab);
            Container.BindFactory<CustomisablePreview, CustomisablePreview.Factory>().FromComponentInNewPrefab(CustomisablePreviewPrefab);
            Container.BindFactory<CollectibleBehaviour, CollectibleBehaviour.Factory>().FromComponentInNewPrefab(CollectibleBehaviourPrefab);
            // This factory class is named GhostFactory instead of Factory, so consumers inject
            // GhostCollectibleBehaviour.GhostFactory to make ghost copies.
            Container.BindFactory<GhostCollectibleBehaviour, GhostCollectibleBehaviour.GhostFactory>().FromComponentInNewPrefab(GhostCollectibleBehaviourPrefab);
            Container.BindFactory<MinigameInitiator, MinigameInitiator.Factory>().FromComponentInNewPrefab(MinigameInitiatorPrefab);
            Container.BindFactory<ThoughtBubble, ThoughtBubble.Factory>().FromComponentInNewPrefab(ThoughtBubblePrefab);
            Container.BindFactory<VIPThoughtBubble, VIPThoughtBubble.Factory>().FromComponentInNewPrefab(VIPThoughtBubblePrefab);
            Container.BindFactory<ShadowBehaviour, ShadowBehaviour.Factory>().FromComponentInNewPrefab(ShadowBehaviourPrefab);
            Container.BindFactory<PriceTag, PriceTag.Factory>().FromComponentInNewPrefab(PriceTagPrefab);
            Container.BindFactory<CellBehaviour, CellBehaviour.Factory>().FromComponentInNewPrefab(CellBehaviourPrefab);
            Container.BindFactory<AudioChannel, AudioChannel.Factory>().FromComponentInNewPrefab(AudioChannelPrefab);

            // UI
            // Each InputBlocker made by the factory is a new copy of the prefab, with its object
            // named "InputBlockerPanel", as in the login scene.
            Container.BindFactory<InputBlocker, InputBlocker.Factory>().FromComponentInNewPrefab(InputBlockerPanelPrefab)
                .WithGameObjectName("InputBlockerPanel");
            Container.BindFactory<FloatyTextBehaviour, FloatyTextBehaviour.Factory>().FromComponentInNewPrefab(FloatyTextBehaviourPrefab);
            Container.BindFactory<CustomerNote, CustomerNote.Factory>().FromComponentInNewPrefab(CustomerNotePrefab);
            Container.BindFactory<DeliverySlot, DeliverySlot.Factory>().FromComponentInNewPrefab(DeliverySlotPrefab);
            Container.BindFactory<DeliverySlotPlaceHolder, DeliverySlotPlaceHolder.Factory>().FromComponentInNewPrefab(DeliverySlotPlaceHolderPrefab);
            Container.BindFactory<DeliveryContentsInfo, DeliveryContentsInfo.Factory>().FromComponentInNewPrefab(DeliveryContentsInfoPrefab);
            Container.BindFactory<DeliveryRewardCard, DeliveryRewardCard.Factory>().FromComponentInNewPrefab(DeliveryRewardCardPrefab);
            Container.BindFactory<ScrollRectCard, ScrollRectCard.Factory>().FromComponentInNewPrefab(ScrollRectCardPrefab);
            Container.BindFactory<CatCard, CatCard.Factory>().FromComponentInNewPrefab(CatCardPrefab);
            Container.BindFactory<FurnitureCard, FurnitureCard.Factory>().FromComponentInNewPrefab(FurnitureCardPrefab);
            Container.BindFactory<CatInventoryCards, CatInventoryCards.Factory>().FromComponentInNewPrefab(CatInventoryCardsPrefab);
            Container.BindFactory<CatLevelUpRequirement, CatLevelUpRequirement.Factory>().FromComponentInNewPrefab(CatLevelUpRequirementPrefab);
            Container.BindFactory<GoalCardBase, GoalCardBase.Factory>().FromComponentInNewPrefab(GoalCardBasePrefab);
            Container.BindFactory<ShopCard, ShopCard.Factory>().FromComponentInNewPrefab(ShopCardPrefab);
            Container.BindFactory<ShopCardComplex, ShopCardComplex.Factory>().FromComponentInNewPrefab(ShopCardComplexPrefab);
            Container.BindFactory<ShopRow, ShopRow.Factory>().FromComponentInNewPrefab(ShopRowPrefab);
            Container.BindFactory<PackContentItemUI, PackContentItemUI.Factory>().FromComponentInNewPrefab(PackContentItemUIPrefab);
            Container.BindFactory<PurchaseItem, PurchaseItem.Factory>().FromComponentInNewPrefab(PurchaseItemPrefab);
            Container.BindFactory<PurchasedShopPack, PurchasedShopPack.Factory>().FromComponentInNewPrefab(PurchasedShopPackPrefab);
            // WithId ties this factory to its PrefabTypeEnum value. An injection point must name
            // that id to receive it; one that asks for HighlightedReward.Factory without the id
            // finds no binding.
            Container.BindFactory<HighlightedReward, HighlightedReward.Factory>().WithId(CatCafe.Enums.PrefabTypeEnum.HighlightedReward).FromComponentInNewPrefab(HighlightedRewardPrefab);
            // The same applies to RewardItem under the EventRewardItem id. Each id has to stay
            // paired with its factory type exactly as here, or injection points asking by id
            // receive nothing.
            Container.BindFactory<RewardItem, RewardItem.Factory>().WithId(CatCafe.Enums.PrefabTypeEnum.EventRewardItem).FromComponentInNewPrefab(RewardItemPrefab);
            Container.BindFactory<NewsItem, NewsItem.Factory>().FromComponentInNewPrefab(NewsItemPrefab);
            Container.BindFactory<ShelfGame, ShelfGame.Factory>().FromComponentInNewPrefab(ShelfGamePrefab);

            // Minigames, made by the minigame container
            Container.BindFactory<MinigameBrushCat, MinigameBrushCat.Factory>().FromComponentInNewPrefab(MinigameBrushCatPrefab);
            Container.BindFactory<MinigameCatToy, MinigameCatToy.Factory>().FromComponentInNewPrefab(MinigameCatToyPrefab);
            Container.BindFactory<MinigameCleanPawPrints, MinigameCleanPawPrints.Factory>().FromComponentInNewPrefab(MinigameCleanPawPrintsPrefab);
            Container.BindFactory<MinigameCleanCoffee, MinigameCleanCoffee.Factory>().FromComponentInNewPrefab(MinigameCleanCoffeePrefab);
            Container.BindFactory<MinigameGiveCatTreat, MinigameGiveCatTreat.Factory>().FromComponentInNewPrefab(MinigameGiveCatTreatPrefab);
            Container.BindFactory<MinigameThrowCatTreat, MinigameThrowCatTreat.Factory>().FromComponentInNewPrefab(MinigameThrowCatTreatPrefab);
            // ThrowableTreatPlatform has a factory separate from MinigameThrowCatTreat's, so
            // platform copies are made independently of the minigame copy, one per Create call.
            Container.BindFactory<ThrowableTreatPlatform, ThrowableTreatPlatform.Factory>().FromComponentInNewPrefab(ThrowableTreatPlatformPrefab);
            Container.BindFactory<MinigameOpenCompartments, MinigameOpenCompartments.Factory>().FromComponentInNewPrefab(MinigameOpenCompartmentsPrefab);
            Container.BindFactory<MinigameMakeCoffee, MinigameMakeCoffee.Factory>().FromComponentInNewPrefab(MinigameMakeCoffeePrefab);
            Container.BindFactory<MinigameMakeSalad, MinigameMakeSalad.Factory>().FromComponentInNewPrefab(MinigameMakeSaladPrefab);
            Container.BindFactory<MinigameMakeSmoothie, MinigameMakeSmoothie.Factory>().FromComponentInNewPrefab(MinigameMakeSmoothiePrefab);
            Container.BindFactory<MinigameMakeSundae, MinigameMakeSundae.Factory>().FromComponentInNewPrefab(MinigameMakeSundaePrefab);
            Container.BindFactory<MinigameMakeWaffles, MinigameMakeWaffles.Factory>().FromComponentInNewPrefab(MinigameMakeWafflesPrefab);
        }
    }
}
