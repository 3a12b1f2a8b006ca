/*
 * Concrete serializable ItemInstanceProvider holding FurnitureStorageInstance items; it adds no
 * members.
 */
using System;
using UnityEngine;

namespace CatCafe.Instances
{
	[Serializable]
	public class FurnitureStorageProvider : ItemInstanceProvider<FurnitureStorageInstance> { }
}
