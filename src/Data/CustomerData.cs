/*
 * Serializable records for two kinds of customer, both built on ItemData. VIPCustomerData carries
 * a name, a gender flag, an age, an occupation ID, four description strings, four desired cat
 * traits, component parts and an unlock level. UniqueCustomerData keeps only a name, a gender
 * flag, an occupation string, parts and one desired trait.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using System;
using System.Collections.Generic;

namespace CatCafe.Data
{
    #region VIPCustomerData
    [Serializable]
    public class VIPCustomerData : ItemData
    {
        public string Name;
        public bool IsMale;
        public int Age;
        public string OccupationID;
        public string Description1;
        public string Description2;
        public string Description3;
        public string Description4;
        public CatTrait DesiredTrait1;
        public CatTrait DesiredTrait2;
        public CatTrait DesiredTrait3;
        public CatTrait DesiredTrait4;
        public List<CustomerComponentInstance> Parts;
        public int LevelUnlocked;
    }
    #endregion

    #region UniqueCustomerData
    [Serializable]
    public class UniqueCustomerData : ItemData
    {
        public string Name;
        public bool IsMale;
        public string Occupation;
        public List<CustomerComponentInstance> Parts;
        public CatTrait DesiredTrait;
    }
    #endregion
}
