/*
 * Ties purchases to Steam: each purchase's identifier is read as a Steam app id, and ownership
 * comes from whether the user is subscribed to that app. The manager's Tick first ticks every
 * purchase through the base class. Then, once Steam is initialized and running and the save system
 * is ready, it asks each purchase to check ownership. This check runs once after each Init, after
 * which needRefresh blocks it.
 */
#region Using Statements
using System;
using System.IO.IsolatedStorage;

using Microsoft.Xna.Framework.Content;

using StorageDevice = Microsoft.Xna.Framework.Storage.StorageDevice;
using CalteRia.Save;
#endregion

namespace CalteRia
{
    internal class IAPPurchase : IAPPurchaseBase
    {
        private Steamworks.AppId_t _iapID;

        public IAPPurchase(string i_sName, IAPType i_iapType, string i_sIdentifier) : base(i_sName, i_iapType, i_sIdentifier)
        {
            // Convert.ToUInt32 throws on a non-numeric or out-of-range identifier, so every added
            // identifier must be a decimal app id.
            _iapID = new Steamworks.AppId_t(Convert.ToUInt32(i_sIdentifier));
        }

        /// <summary>
        /// Empty, so Buy leaves Bought unchanged; here ownership comes only from TryAlreadyBought
        /// or ForceBuy.
        /// </summary>
        public override void RequestBuy()
        {
        }

        public override void TryAlreadyBought()
        {
            Bought = Steamworks.SteamApps.BIsSubscribedApp(_iapID);
        }
    }
    
    public class InAppPurchaseManager : InAppPurchaseManagerBase
    {
        private bool needRefresh = true;

        public InAppPurchaseManager()
        {
        }

        public override string Key
        {
            get
            {
                
                // With Steam available the key is the user's persona name; otherwise the base key
                // is returned.
                if (SteamHelper.Initialized && Steamworks.SteamAPI.IsSteamRunning())
                {
                    return Steamworks.SteamFriends.GetPersonaName();
                }
                return base.Key;
            }
        }

        public override void Init()
        {
            base.Init();
            needRefresh = true;
        }

        public override void Uninit()
        {
            base.Uninit();
        }

        public override void Tick()
        {
            base.Tick();
            UpdateIAP();
        }

        private void UpdateIAP()
        {
            if (needRefresh && SteamHelper.Initialized && Steamworks.SteamAPI.IsSteamRunning() && SaveSystemBase.Singleton.Ready)
            {
                foreach (IAPPurchase iap in iapPurchases)
                {
                    iap.TryAlreadyBought();
                }

                needRefresh = false;
            }
        }
    }
}
