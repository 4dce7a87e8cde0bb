/*
 * Holds analytics configuration in a scriptable asset and exposes it through static read-only
 * properties. Each property goes through Instance, which calls Create the first time the cached
 * instance is null. GetAssetName gives the base class the asset name to use.
 */
using UnityEngine;
using pellaNo.Objects;

namespace pellaNo.Analytics
{
    public class gtAnalyticsSettings : gtScriptableObject<gtAnalyticsSettings>
    {
        /// <summary>
        /// HideInInspector only hides these public fields from the default inspector; Unity still
        /// serializes them, so values saved in the asset are kept.
        /// </summary>
        [HideInInspector]
        public bool useUpsight;

		[HideInInspector]
		public bool useUpsightTesting;

		/// <summary>
		/// Starts as true, so submission is on unless the asset turns it off.
		/// </summary>
		[HideInInspector]
		public bool doSubmitMessages = true;

        [HideInInspector]
        public string upsightAppToken = string.Empty;

        [HideInInspector]
        public string upsightSecretKey = string.Empty;

		[HideInInspector]
		public string zenmetorAnalyticsAppNameQA = string.Empty;

		[HideInInspector]
		public string zenmetorAnalyticsAppNameProd = string.Empty;

        [HideInInspector]
        public string geoLocationDevURL = string.Empty;
        
        [HideInInspector]
        public string geoLocationProdURL = string.Empty;

		[HideInInspector]
		public string appLovinSdkKey = string.Empty;

		const string AnalyticsSettingsAssetName = "AnalyticsSettings";
		
		/// <summary>
		/// Private, so callers reach settings only through the static properties; the first access
		/// of any property triggers Create.
		/// </summary>
		static gtAnalyticsSettings Instance
		{
			get
			{
				if(instance == null)
				{
					Create();
				}
				return instance;
			}
		}
		
		public static bool DoSubmitMessages						{ get { return Instance.doSubmitMessages; } }
				
		public static bool UseUpsight							{ get { return Instance.useUpsight; } }
		
		public static bool UseUpsightTesting					{ get { return Instance.useUpsightTesting; } }
		
		public static string UpsightAppToken					{ get { return Instance.upsightAppToken; } }
		
		public static string UpsightSecretKey					{ get { return Instance.upsightSecretKey; } }
		
		public static string ZenmetorAnalyticsAppNameQA				{ get { return Instance.zenmetorAnalyticsAppNameQA; } }
		
		public static string ZenmetorAnalyticsAppNameProd			{ get { return Instance.zenmetorAnalyticsAppNameProd; } }
		
		public static string GeoLocationDevURL 					{ get { return Instance.geoLocationDevURL; } }
		
		public static string GeoLocationProdURL 				{ get { return Instance.geoLocationProdURL; } }
		
		/// <summary>
		/// Returns the fixed name "AnalyticsSettings" that the base class uses to find this asset.
		/// </summary>
		protected override string GetAssetName()
		{
			return AnalyticsSettingsAssetName;
		}
	}
}
