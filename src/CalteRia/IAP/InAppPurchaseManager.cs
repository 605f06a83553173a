/*
 * Adds the Steam side to the purchase manager. Each Tick first runs the base per-purchase tick;
 * then, once after each Init, it asks Steam whether each listed purchase is already owned.
 */
using Steamworks;
using CalteRia.Save;

namespace CalteRia.IAP
{
	/// <summary>
	/// Platform independent functions related to InAppPurchases
	/// </summary>
	public class InAppPurchaseManager : InAppPurchaseManagerBase
	{
		bool needRefresh = true;

        public override string Key
        {
            get
            {
                // While Steam is up, the signed-in user's persona name serves as the key.
                if (SteamHelper.Initialized && SteamAPI.IsSteamRunning())
                {
                    return SteamFriends.GetPersonaName();
                }
                else
                {
                    return base.Key;
                }
            }
        }

        public override void Init()
		{
			base.Init(); // empty in current implementation.
			needRefresh = true;
		}

		public override void Uninit()
		{
			// cleanup as required.
			base.Uninit();
		}

		public override void Tick()
		{

			base.Tick();

			UpdateIAP();
		}

		void UpdateIAP()
		{
            // Until Steam runs and saves are ready, needRefresh stays set and each Tick tries
            // again.
            if (needRefresh && SteamHelper.Initialized && SteamAPI.IsSteamRunning() && SaveSystemBase.Singleton.Ready)
            {
                foreach (IAPPurchase purchase in iapPurchases)
                {
                    purchase.TryAlreadyBought();
                }
                needRefresh = false;
            }
        }
	}
}
