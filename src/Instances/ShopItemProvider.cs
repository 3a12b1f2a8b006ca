/*
 * Concrete serializable ItemInstanceProvider holding ShopItemInstance items; it adds no members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class ShopItemProvider : ItemInstanceProvider<ShopItemInstance> { }
}
