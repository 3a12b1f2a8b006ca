/*
 * Picks customer first names from ten name providers, one per region and sex. Both public methods
 * go through GetFirstNameDatabase, which maps the region and the isMale flag to a provider. The
 * chosen provider then either draws a random entry or looks one up by ID, and the entry's Name is
 * returned.
 */
using UnityEngine;
using CatCafe.Data;
using CatCafe.Enums;

namespace CatCafe.Managers
{
	public class CustomerNameManager
	{
		/// <summary>
		/// Public fields read at call time by GetFirstNameDatabase, so replacing one changes every
		/// later lookup for that region and sex.
		/// </summary>
		public DataProvider<CustomerNameData> AmericaEuropeMaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> AmericaEuropeFemaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> EastAsiaMaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> EastAsiaFemaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> AfricaMaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> AfricaFemaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> SouthAsiaMaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> SouthAsiaFemaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> SouthAmericaPolynesiaMaleNamesDB = new DataProvider<CustomerNameData>();
		public DataProvider<CustomerNameData> SouthAmericaPolynesiaFemaleNamesDB = new DataProvider<CustomerNameData>();

		public string GetRandomFirstName(Region customerRegion, bool isMale)
		{
			return GetFirstNameDatabase(customerRegion, isMale).GetRandomItem().Name;
		}

		/// <summary>
		/// Uses the same region and sex mapping as GetRandomFirstName, so an ID must be looked up
		/// with the same region and isMale values it was drawn with.
		/// </summary>
		public string LookupFirstName(string nameID, Region customerRegion, bool isMale)
		{
			return GetFirstNameDatabase(customerRegion, isMale).GetByID(nameID).Name;
		}

		DataProvider<CustomerNameData> GetFirstNameDatabase(Region customerRegion, bool isMale)
		{
			// Fallback for any region not named in the switches: such a customer gets a name from
			// the America/Europe male provider even when isMale is false.
			DataProvider<CustomerNameData> returnData = AmericaEuropeMaleNamesDB;
			if (isMale)
			{
				switch (customerRegion)
				{
					case Region.AmericaEurope:
						returnData = AmericaEuropeMaleNamesDB;
						break;
					case Region.EastAsia:
						returnData = EastAsiaMaleNamesDB;
						break;
					case Region.Africa:
						returnData = AfricaMaleNamesDB;
						break;
					case Region.SouthAsia:
						returnData = SouthAsiaMaleNamesDB;
						break;
					case Region.SouthAmericaPolynesia:
						returnData = SouthAmericaPolynesiaMaleNamesDB;
						break;
				}
			}
			else
			{
				// Example: Region.EastAsia with isMale false returns EastAsiaFemaleNamesDB.
				switch (customerRegion)
				{
					case Region.AmericaEurope:
						returnData = AmericaEuropeFemaleNamesDB;
						break;
					case Region.EastAsia:
						returnData = EastAsiaFemaleNamesDB;
						break;
					case Region.Africa:
						returnData = AfricaFemaleNamesDB;
						break;
					case Region.SouthAsia:
						returnData = SouthAsiaFemaleNamesDB;
						break;
					case Region.SouthAmericaPolynesia:
						returnData = SouthAmericaPolynesiaFemaleNamesDB;
						break;
				}
			}

			return returnData;
		}
	}
}
