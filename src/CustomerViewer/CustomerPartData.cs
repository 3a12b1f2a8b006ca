/*
 * Loads the customer part definitions and the part-type-to-mix tables from JSON text assets into
 * two DataProviders when the component wakes. Other components can query them afterwards.
 * LoadDataBlob turns any loading failure into logged messages and an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CatCafe.Enums;
using CatCafe.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Runaway.Extensions;

namespace CatCafe.CustomerViewer
{
	public class CustomerPartData : MonoBehaviour
	{
		public DataProvider<PartItemData> CustomerPartsDB      = new DataProvider<PartItemData>();
		public DataProvider<PartTypeToMixesData> PartTypeToMixesDB = new DataProvider<PartTypeToMixesData>();

		/// <summary>
		/// Awake runs before any Start, so components reading the providers in their own Start see
		/// them already filled.
		/// </summary>
		private void Awake()
		{
			CustomerPartsDB.SetItems(LoadDataBlob<PartItemData>("CustomerData/PartsData"));
			PartTypeToMixesDB.SetItems(LoadDataBlob<PartTypeToMixesData>("CustomerData/PartTypesToMixes"));
		}

		private static IList<T> LoadDataBlob<T>(string blobName)
		{
			try
			{
				// Looks up Resources/Data/<blobName>. If the asset is missing or is not a
				// TextAsset, the cast yields null and reading its text throws, which lands in the
				// catch.
				return JsonHelper.FromJson<T>((Resources.Load(Path.Combine("Data", blobName)) as TextAsset).text);
			}
			catch ( Exception ex )
			{
				Debug.LogFormat("Error loading {0} data blob:", blobName);
				Debug.LogFormat("{0}", ex.Message);
				Debug.LogFormat("{0}", ex.StackTrace);

				// An empty list leaves the provider usable with no items instead of letting Awake
				// fail.
				return new List<T>();
			}
		}		
	}
}
