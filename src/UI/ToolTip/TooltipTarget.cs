/*
 * On tap, shows the assigned tooltip through TooltipController at this object's position plus
 * TooltipOffset, then fills it from the reference item or with heart requirements. Nothing happens
 * when no tooltip is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using CatCafe.Behaviours;
using CatCafe.Managers;
using Zenject;
using CatCafe.UI.ToolTip;

namespace CatCafe.UI.ToolTip
{
    public class TooltipTarget : InteractableBehaviour
    {
        public string BlockerLayerName = "HUD";
        public Tooltip TargetTooltip;
        public Vector2 TooltipOffset;
        public Data.UpgradeItemProxy ReferenceData;
        public bool UsingReferenceItem;
        public bool HeartReqTooltip;
        public bool LevelTooltip;
        private TooltipController _tooltipController;

        [Inject]
        public void Initialize(TooltipController tooltipController)
        {
            _tooltipController = tooltipController;
        }

        void Awake()
        {
        }

        public override void OnTapStart(PointerEventData data)
        {
            //Tooltip has not been set - This happens on objects that are not associated with a personality as this script is shared.
            if (TargetTooltip == null)
                return;

            // Copies the LevelTooltip flag onto the tooltip, treated as a PersonalityTooltip,
            // before it is shown.
            if(LevelTooltip || TargetTooltip is PersonalityTooltip)
                (TargetTooltip as PersonalityTooltip).LevelTooltip = LevelTooltip;

            // Casts the world position to 2D, so its z component is dropped before the offset is
            // added.
            Vector2 tooltipPos = (Vector2)transform.position + TooltipOffset;
            _tooltipController.ShowMenu(TargetTooltip, tooltipPos, BlockerLayerName, 805);

            // The reference item takes precedence over hearts. Either update runs after ShowMenu,
            // on the tooltip cast to RequirementTooltip.
            if (UsingReferenceItem)
                (TargetTooltip as RequirementTooltip).UpdateWithItem(ReferenceData);
            else if (HeartReqTooltip)
                (TargetTooltip as RequirementTooltip).SetupWithHearts();
        }
    }
}
