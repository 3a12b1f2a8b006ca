/*
 * Marks a world area with the furniture types allowed in it. The inspector booleans become a list
 * of FurnitureType in Awake and again in OnValidate, and GetValidFurnitureTypes returns that list.
 * OnValidate also sizes the required DebugRectangle to Bounds and colours it by summing the colour
 * of each allowed type, or uses black when JeffRow is set.
 */
using System.Collections.Generic;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Behaviours {
  [ExecuteInEditMode]
  [RequireComponent(typeof(DebugRectangle))]
  public class FurnitureRuleArea : WorldBounds {
    private DebugRectangle _debugRectangle;
    /// <summary>
    /// Replaced by a new list on each rebuild, so a caller holding an earlier list keeps the old
    /// contents.
    /// </summary>
    private List<FurnitureType> _validTypes;

    [Header("Valid furniture types")]
    public bool Normal;
    public bool Rug;
    public bool Wall;
    public bool FloorObject;
    public bool Interactive;
    [Header("Magical row to help place things next to the wall, but not be visible")]
    public bool JeffRow;

    void Awake ()
    {
      SetupValidFurnitureTypes();
    }

    private void SetupValidFurnitureTypes ()
    {
      _validTypes = new List<FurnitureType>();
      if(Normal) {
        _validTypes.Add(FurnitureType.Normal);
      }
      if(Rug) {
        _validTypes.Add(FurnitureType.Rug);
      }
      if(Wall) {
        _validTypes.Add(FurnitureType.Wall);
      }
      if(FloorObject) {
        _validTypes.Add(FurnitureType.FloorObject);
      }
      if(Interactive) {
        _validTypes.Add(FurnitureType.InteractiveFurniture);
      }
    }

    public List<FurnitureType> GetValidFurnitureTypes ()
    {
      return _validTypes;
    }

    public void OnValidate()
    {
      if(_debugRectangle == null) {
        _debugRectangle = GetComponent<DebugRectangle>();
      }

      // Rebuilding the list here keeps it in step with inspector edits, including in edit mode.
      SetupValidFurnitureTypes();

      // Colours add per channel without clamping. For example, a red type plus a blue type gives
      // magenta.
      Color c = Color.black;

      if(Normal) {
        c += FurnitureTypeHelper.GetColor(FurnitureType.Normal);
      }
      if(Rug) {
        c += FurnitureTypeHelper.GetColor(FurnitureType.Rug);
      }
      if(Wall) {
        c += FurnitureTypeHelper.GetColor(FurnitureType.Wall);
      }
      if(FloorObject) {
        c += FurnitureTypeHelper.GetColor(FurnitureType.FloorObject);
      }
      if(Interactive) {
        c += FurnitureTypeHelper.GetColor(FurnitureType.InteractiveFurniture);
      }
      // JeffRow overrides every type colour, so such rows are drawn black.
      if(JeffRow) {
        c = Color.black;
      }

      _debugRectangle.Size = Bounds.size;
      _debugRectangle.Color = c;
    }

    public void SetDrawBounds(bool drawBounds)
    {
      if(_debugRectangle == null) {
        _debugRectangle = GetComponent<DebugRectangle>();
      }
      // Switches the rectangle component itself, which turns its drawing on or off.
      _debugRectangle.enabled = drawBounds;
    }
  }
}
