/*
 * Global settings for menu and gameplay presentation. They hold the sound and music IDs used for
 * menu navigation, hero and map selection, and in-game events, along with the fill and outline
 * colors of challenge banners in the HUD. One shared instance is exposed through a static
 * Singleton. Category attributes let a property grid group the members under Sound, Music and HUD
 * - Challenge.
 */
using CalteRia.Graphics.Resource;
using CalteRia.Attributes;
using CalteRia.Audio;
using CalteRia.Helper;

using Microsoft.Xna.Framework;

using System.ComponentModel;
using CalteRia.Context;

namespace CalteRia.Data
{
    /// <summary>
    /// Derives from GlobalSettings without overriding GameLoaded or EditorLoaded, so those hooks do
    /// nothing for this type.
    /// </summary>
    public class MenuSettings : GlobalSettings
    {
        static MenuSettings _singleton;
        public static MenuSettings Singleton
        {
            get => _singleton;
            // Assigning replaces the instance seen by every reader of Singleton. The follow-up
            // call passes null to AddReloadableAssetUser, whose body is empty.
            set
            {
                _singleton = value;
                MenuSettings.AddReloadableAssetUser(null);
            }
        }

        /// <summary>
        /// The name has no extension. Given such a name, CreateOrLoad loads it from under the
        /// Global folder and appends .zjson when forming the file path.
        /// </summary>
        public static readonly string FILENAME = "MenuSettings";


        /// <summary>
        /// Accepts a user and does nothing with it. The Singleton setter is the shown caller, and
        /// it passes null.
        /// </summary>
        public static void AddReloadableAssetUser(IReloadableAssetUser user) 
            { }

        #region Sound

        [Category("Sound")]
        public SoundID PlayerDefaultKOSound { get; set; } = new(""); // To silence KO sound, make the RawSound stored within it null.

        [Category("Sound")]
        public SoundID PlayerHeroSwapSound { get; set; } = new("HeroSwap");

        [Category("Sound")]
        public SoundID PlayerTeamSpecialActivationSound { get; set; } = new("TeamSpecialActivation");

        #region Menu - Hero Selection

        /// <summary>
        /// The escaped backslash yields a single backslash at runtime, giving a folder-style name
        /// such as Menus\CharacterSelection_Move.
        /// </summary>
        [Category("Sound")]
        public SoundID CharacterSelectMoveCursorSound { get; set; } = new("Menus\\CharacterSelection_Move");

        [Category("Sound")]
        public SoundID CharacterSelectConfirmSound { get; set; } = new("Menus\\CharacterSelection_Confirm");

        /// <summary>
        /// From here on, many sounds use the parameterless SoundID constructor instead of a named
        /// default, so no sound name is passed in for them.
        /// </summary>
        [Category("Sound")]
        public SoundID PaletteChangeSound { get; set; } = new();

        [Category("Sound")]
        public SoundID PlayerJoinSound { get; set; } = new();

        /// <summary>
        /// Separate join sounds exist for player slots two to four, alongside the general
        /// PlayerJoinSound.
        /// </summary>
        [Category("Sound")]
        public SoundID Player2JoinSound { get; set; } = new();

        [Category("Sound")]
        public SoundID Player3JoinSound { get; set; } = new();

        [Category("Sound")]
        public SoundID Player4JoinSound { get; set; } = new();

        #endregion

        #region Menu - Main Menu

        /// <summary>
        /// Main-menu sounds mix folder-style names under Menus with plain names such as MenuDenied.
        /// </summary>
        [Category("Sound")]
        public SoundID MenuExitSound { get; set; } = new("Menus\\MainMenu_Back");

        [Category("Sound")]
        public SoundID MenuMoveCursorSound { get; set; } = new("Menus\\MainMenu_Move");

        [Category("Sound")]
        public SoundID MenuConfirmSound { get; set; } = new("Menus\\MainMenu_Confirm");

        [Category("Sound")]
        public SoundID MenuDeniedSound { get; set; } = new("MenuDenied");

        [Category("Sound")]
        public SoundID MenuDeleteSaveWarningSound { get; set; } = new("DeleteFileWarning");

        [Category("Sound")]
        public SoundID MenuQuitWarningSound { get; set; } = new("MenuQuitWarning");

        [Category("Sound")]
        public SoundID MenuPauseSound { get; set; } = new("MenuPause");

        [Category("Sound")]
        public SoundID MenuVaultUnlockSound { get; set; } = new();

        [Category("Sound")]
        public SoundID MenuVaultUnlockingSound { get; set; } = new();

        [Category("Sound")]
        public SoundID MenuRankUpSound { get; set; } = new();

        [Category("Sound")]
        public SoundID MenuEndScreenPlayerTallySound { get; set; } = new();

        [Category("Sound")]
        public SoundID MenuEndScreenGlobalTallySound { get; set; } = new();

        [Category("Sound")]
        public SoundID GoIndicatorSound { get; set; } = new();
        [Category("Sound")]
        public SoundID MenuWarningSound { get; set; } = new();

        #endregion

        #region Menu - Map Select (& extra buttons)

        [Category("Sound")]
        public SoundID PartyUpSound { get; set; } = new();

        [Category("Sound")]
        public SoundID ModifiersSound { get; set; } = new();

        [Category("Sound")]
        public SoundID PressAnyButtonSound { get; set; } = new();

        #endregion

        #region General Menu
        [Category("Sound")]
        public SoundID MenuHorizontalMoveCursorSound { get; set; } = new();

        [Category("Sound")]
        public SoundID MenuToggleSound { get; set; } = new();

        #endregion

        #region Gameplay

        /// <summary>
        /// These sounds belong to in-game events rather than menus, despite living in menu
        /// settings.
        /// </summary>
        [Category("Sound")]
        public SoundID PlayerAmmoDepletedSound { get; set; } = new();

        [Category("Sound")]
        public SoundID BossIntroLetterboxSound { get; set; } = new();

        [Category("Sound")]
        public SoundID ArmoredBarDepletedSound { get; set; } = new();

        [Category("Sound")]
        public SoundID ChallengeCompletedSound { get; set; } = new();

        [Category("Sound")]
        public SoundID ChallengeFailedSound { get; set; } = new();

        #endregion

        #endregion

        #region Music

        /// <summary>
        /// Every music ID below is built with the parameterless MusicID constructor, so none is
        /// given a name here.
        /// </summary>
        [Category("Music")]
        public MusicID PressAnyButtonMusic { get; set; } = new();

        [Category("Music")]
        public MusicID MainMenuMusic { get; set; } = new();

        [Category("Music")]
        public MusicID HeroAndMapSelectionMusic { get; set; } = new();

        [Category("Music")]
        public MusicID BossFightMusic { get; set; } = new();

        [Category("Music")]
        public MusicID FinalBossFightMusic { get; set; } = new();

        [Category("Music")]
        public MusicID StageEndMusic { get; set; } = new();

        [Category("Music")]
        public MusicID CreditsMusic { get; set; } = new();

        [Category("Music")]
        public MusicID VaultHeroLabMusic { get; set; } = new();

        [Category("Music")]
        public MusicID VaultCosmicMatrixMusic { get; set; } = new();

        [Category("Music")]
        public MusicID VaultCorpsFilesMusic { get; set; } = new();

        [Category("Music")]
        public MusicID VaultAchievementsMusic { get; set; } = new();

        [Category("Music")]
        public MusicID GameOverMusic { get; set; } = new();

        #endregion

        #region HUD

        #region Challenge

        /// <summary>
        /// Twelve colors form fill and outline pairs for the title and the description across three
        /// states: Update, Completed and Failed. Fills default to white, while outlines default to
        /// blue, green and red for the three states respectively.
        /// </summary>
        [Category("HUD - Challenge")]
        public Color ChallengeTitleColorUpdate { get; set; } = Color.White;

        [Category("HUD - Challenge")]
        public Color ChallengeTitleOutlineColorUpdate { get; set; } = Color.Blue;

        [Category("HUD - Challenge")]
        public Color ChallengeDescriptionColorUpdate { get; set; } = Color.White;

        [Category("HUD - Challenge")]
        public Color ChallengeDescriptionOutlineColorUpdate { get; set; } = Color.Blue;

        [Category("HUD - Challenge")]
        public Color ChallengeTitleColorCompleted { get; set; } = Color.White;

        [Category("HUD - Challenge")]
        public Color ChallengeTitleOutlineColorCompleted { get; set; } = Color.Green;

        [Category("HUD - Challenge")]
        public Color ChallengeDescriptionColorCompleted { get; set; } = Color.White;

        [Category("HUD - Challenge")]
        public Color ChallengeDescriptionOutlineColorCompleted { get; set; } = Color.Green;

        [Category("HUD - Challenge")]
        public Color ChallengeTitleColorFailed { get; set; } = Color.White;

        [Category("HUD - Challenge")]
        public Color ChallengeTitleOutlineColorFailed { get; set; } = Color.Red;

        [Category("HUD - Challenge")]
        public Color ChallengeDescriptionColorFailed { get; set; } = Color.White;

        [Category("HUD - Challenge")]
        public Color ChallengeDescriptionOutlineColorFailed { get; set; } = Color.Red;
        #endregion

        #endregion
    }
}
