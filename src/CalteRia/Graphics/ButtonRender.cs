/*
 * Loads and draws the on-screen icons for input prompts: controller buttons, keyboard keys and
 * custom button images loaded from files. Init fills texture arrays from the path tables, indexed
 * by button and then by GamePadButtonType, and must run before any other call, because it also
 * creates the per-player flash timer arrays. MeasureButton and Render share the same choices: a
 * keyboard key is drawn as a key cap built from three background pieces with a text or icon label,
 * and any other button is drawn as one texture. Tick runs once per frame, polls input for each
 * player and starts short flash timers; while a timer is positive, Render draws the flash texture
 * instead. The combo methods lay several prompts out in a row with a "+" between each pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CalteRia;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics.Font;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Player;
using CalteRia.Controller;

namespace CalteRia.Graphics
{
    /// <summary>
    /// Each instance holds its own loaded textures, timers and display switches, but the current
    /// menu controller is held in a static field and shared by all instances. Render and the combo
    /// methods draw through Renderer.Singleton and may change its ForcedTint for the length of one
    /// call.
    /// </summary>
    public class ButtonRender
    {
        /// <summary>
        /// Length of a flash, in the same time units Tick receives as deltaTime. With 60 frames per
        /// second, a flash stays visible for four Tick calls (see Tick).
        /// </summary>
        public const float BUTTON_FLASH_DURATION = 0.08f;

        /// <summary>
        /// Text drawn between the prompts of a combo. MeasureButtonCombo and GetButtonComboOffsets
        /// measure this constant, while RenderButtonCombo draws the literal "+", which is the same
        /// string, so the measured and drawn widths agree.
        /// </summary>
        private const string COMBO_SEPARATOR = "+";

        /// <summary>
        /// The Enter key gets its own texture instead of the three-piece key cap, and its drawn
        /// width comes from this texture alone.
        /// </summary>
        public const string KEYBOARD_ENTER_KEY_TEXTURE = "Global\\Controller\\Windows\\KeyEnter";

        public const string KEYBOARD_ENTER_KEY_FLASH_TEXTURE = "Global\\Controller\\Windows\\KeyEnterFlash";

        /// <summary>
        /// Number of Keys values that have flash timers and that Tick polls each frame. Any key
        /// value passed to FlashButton or Render for the keyboard must be below this number,
        /// because it indexes _keyFlashTimers directly.
        /// </summary>
        private const int KEYS_COUNT = 256;

        /// <summary>
        /// Texture paths for controller prompts. The row index is the SyrirenButton value and the
        /// column index is the GamePadButtonType value, so rows must stay in SyrirenButton order
        /// and every row must have one entry per button type. An empty path is never loaded, so
        /// that slot stays null: MeasureButton then returns zero size and Render draws nothing.
        /// </summary>
        public static readonly string[][] MENU_BUTTON_TEXTURES = new string[][]
        {
            // Controller_A
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonA",
                "Global\\Controller\\PS4\\ButtonA",
                "Global\\Controller\\PS4\\ButtonA",
                "Global\\Controller\\PS4\\ButtonA",
                "Global\\Controller\\XboxOne\\ButtonA",
                "Global\\Controller\\Switch\\ButtonB",
                "Global\\Controller\\Switch\\DirButtonsDown",
                "Global\\Controller\\Switch\\DirButtonsDown",
                "Global\\Controller\\Switch\\ButtonB"
            },
            // Controller_B
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonB",
                "Global\\Controller\\PS4\\ButtonB",
                "Global\\Controller\\PS4\\ButtonB",
                "Global\\Controller\\PS4\\ButtonB",
                "Global\\Controller\\XboxOne\\ButtonB",
                "Global\\Controller\\Switch\\ButtonA",
                "Global\\Controller\\Switch\\DirButtonsRight",
                "Global\\Controller\\Switch\\DirButtonsRight",
                "Global\\Controller\\Switch\\ButtonA"
            },
            // Controller_X
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonX",
                "Global\\Controller\\PS4\\ButtonX",
                "Global\\Controller\\PS4\\ButtonX",
                "Global\\Controller\\PS4\\ButtonX",
                "Global\\Controller\\XboxOne\\ButtonX",
                "Global\\Controller\\Switch\\ButtonY",
                "Global\\Controller\\Switch\\DirButtonsLeft",
                "Global\\Controller\\Switch\\DirButtonsLeft",
                "Global\\Controller\\Switch\\ButtonY"
            },
            // Controller_Y
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonY",
                "Global\\Controller\\PS4\\ButtonY",
                "Global\\Controller\\PS4\\ButtonY",
                "Global\\Controller\\PS4\\ButtonY",
                "Global\\Controller\\XboxOne\\ButtonY",
                "Global\\Controller\\Switch\\ButtonX",
                "Global\\Controller\\Switch\\DirButtonsUp",
                "Global\\Controller\\Switch\\DirButtonsUp",
                "Global\\Controller\\Switch\\ButtonX"
            },
            // Controller_Start
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonStart",
                "Global\\Controller\\PS4\\ButtonStart",
                "Global\\Controller\\PS4\\ButtonStart",
                "Global\\Controller\\PS5\\ButtonStart",
                "Global\\Controller\\XboxOne\\ButtonStart",
                "Global\\Controller\\Switch\\ButtonStart",
                "Global\\Controller\\Switch\\ButtonBack",
                "Global\\Controller\\Switch\\ButtonStart",
                "Global\\Controller\\Switch\\ButtonPlus"
            },
            // Controller_Back
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonBack",
                "Global\\Controller\\PS4\\ButtonBack",
                "Global\\Controller\\PS4\\ButtonShare",
                "Global\\Controller\\PS5\\ButtonShare",
                "Global\\Controller\\XboxOne\\ButtonBack",
                "Global\\Controller\\Switch\\ButtonBack",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonMinus"
            },
            // Controller_LeftShoulder
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLB",
                "Global\\Controller\\PS4\\ButtonLB",
                "Global\\Controller\\PS4\\ButtonLB",
                "Global\\Controller\\PS4\\ButtonLB",
                "Global\\Controller\\XboxOne\\ButtonLB",
                "Global\\Controller\\Switch\\ButtonLB",
                "Global\\Controller\\Switch\\ButtonSL",
                "Global\\Controller\\Switch\\ButtonSL",
                "Global\\Controller\\Switch\\ButtonLB"
            },
            // Controller_RightShoulder
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRB",
                "Global\\Controller\\PS4\\ButtonRB",
                "Global\\Controller\\PS4\\ButtonRB",
                "Global\\Controller\\PS4\\ButtonRB",
                "Global\\Controller\\XboxOne\\ButtonRB",
                "Global\\Controller\\Switch\\ButtonRB",
                "Global\\Controller\\Switch\\ButtonSR",
                "Global\\Controller\\Switch\\ButtonSR",
                "Global\\Controller\\Switch\\ButtonRB"
            },
            // Controller_LeftTrigger
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLT",
                "Global\\Controller\\PS4\\ButtonLT",
                "Global\\Controller\\PS4\\ButtonLT",
                "Global\\Controller\\PS4\\ButtonLT",
                "Global\\Controller\\XboxOne\\ButtonLT",
                "Global\\Controller\\Switch\\ButtonLT",
                "Global\\Controller\\Switch\\ButtonLT",
                "Global\\Controller\\Switch\\ButtonRB",
                "Global\\Controller\\Switch\\ButtonLT"
            },
            // Controller_RightTrigger
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRT",
                "Global\\Controller\\PS4\\ButtonRT",
                "Global\\Controller\\PS4\\ButtonRT",
                "Global\\Controller\\PS4\\ButtonRT",
                "Global\\Controller\\XboxOne\\ButtonRT",
                "Global\\Controller\\Switch\\ButtonRT",
                "Global\\Controller\\Switch\\ButtonLB",
                "Global\\Controller\\Switch\\ButtonRT",
                "Global\\Controller\\Switch\\ButtonRT"
            },
            // Controller_LeftStick
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSPressed",
                "Global\\Controller\\PS4\\ButtonL3",
                "Global\\Controller\\PS4\\ButtonL3",
                "Global\\Controller\\PS4\\ButtonL3",
                "Global\\Controller\\XboxOne\\ButtonLSPressed",
                "Global\\Controller\\Switch\\ButtonLSPressed",
                "Global\\Controller\\Switch\\ButtonLSPressed",
                "Global\\Controller\\Switch\\ButtonLSPressed",
                "Global\\Controller\\Switch\\ButtonLSPressed"
            },
            // Controller_RightStick
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSPressed",
                "Global\\Controller\\PS4\\ButtonR3",
                "Global\\Controller\\PS4\\ButtonR3",
                "Global\\Controller\\PS4\\ButtonR3",
                "Global\\Controller\\XboxOne\\ButtonRSPressed",
                "Global\\Controller\\Switch\\ButtonRSPressed",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSPressed"
            },
            // Controller_Guide
            new string[]
            {
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                ""
            },
            // Controller_LeftStickUp
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSUp",
                "Global\\Controller\\PS4\\ButtonLSUp",
                "Global\\Controller\\PS4\\ButtonLSUp",
                "Global\\Controller\\PS4\\ButtonLSUp",
                "Global\\Controller\\XboxOne\\ButtonLSUp",
                "Global\\Controller\\Switch\\ButtonLSUp",
                "Global\\Controller\\Switch\\ButtonLSUp",
                "Global\\Controller\\Switch\\ButtonLSUp",
                "Global\\Controller\\Switch\\ButtonLSUp"
            },
            // Controller_LeftStickDown
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSDown",
                "Global\\Controller\\PS4\\ButtonLSDown",
                "Global\\Controller\\PS4\\ButtonLSDown",
                "Global\\Controller\\PS4\\ButtonLSDown",
                "Global\\Controller\\XboxOne\\ButtonLSDown",
                "Global\\Controller\\Switch\\ButtonLSDown",
                "Global\\Controller\\Switch\\ButtonLSDown",
                "Global\\Controller\\Switch\\ButtonLSDown",
                "Global\\Controller\\Switch\\ButtonLSDown"
            },
            // Controller_LeftStickLeft
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSLeft",
                "Global\\Controller\\PS4\\ButtonLSLeft",
                "Global\\Controller\\PS4\\ButtonLSLeft",
                "Global\\Controller\\PS4\\ButtonLSLeft",
                "Global\\Controller\\XboxOne\\ButtonLSLeft",
                "Global\\Controller\\Switch\\ButtonLSLeft",
                "Global\\Controller\\Switch\\ButtonLSLeft",
                "Global\\Controller\\Switch\\ButtonLSLeft",
                "Global\\Controller\\Switch\\ButtonLSLeft"
            },
            // Controller_LeftStickRight
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSRight",
                "Global\\Controller\\PS4\\ButtonLSRight",
                "Global\\Controller\\PS4\\ButtonLSRight",
                "Global\\Controller\\PS4\\ButtonLSRight",
                "Global\\Controller\\XboxOne\\ButtonLSRight",
                "Global\\Controller\\Switch\\ButtonLSRight",
                "Global\\Controller\\Switch\\ButtonLSRight",
                "Global\\Controller\\Switch\\ButtonLSRight",
                "Global\\Controller\\Switch\\ButtonLSRight"
            },
            // Controller_RightStickUp
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSUp",
                "Global\\Controller\\PS4\\ButtonRSUp",
                "Global\\Controller\\PS4\\ButtonRSUp",
                "Global\\Controller\\PS4\\ButtonRSUp",
                "Global\\Controller\\XboxOne\\ButtonRSUp",
                "Global\\Controller\\Switch\\ButtonRSUp",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSUp"
            },
            // Controller_RightStickDown
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSDown",
                "Global\\Controller\\PS4\\ButtonRSDown",
                "Global\\Controller\\PS4\\ButtonRSDown",
                "Global\\Controller\\PS4\\ButtonRSDown",
                "Global\\Controller\\XboxOne\\ButtonRSDown",
                "Global\\Controller\\Switch\\ButtonRSDown",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSDown"
            },
            // Controller_RightStickLeft
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSLeft",
                "Global\\Controller\\PS4\\ButtonRSLeft",
                "Global\\Controller\\PS4\\ButtonRSLeft",
                "Global\\Controller\\PS4\\ButtonRSLeft",
                "Global\\Controller\\XboxOne\\ButtonRSLeft",
                "Global\\Controller\\Switch\\ButtonRSLeft",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSLeft"
            },
            // Controller_RightStickRight
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSRight",
                "Global\\Controller\\PS4\\ButtonRSRight",
                "Global\\Controller\\PS4\\ButtonRSRight",
                "Global\\Controller\\PS4\\ButtonRSRight",
                "Global\\Controller\\XboxOne\\ButtonRSRight",
                "Global\\Controller\\Switch\\ButtonRSRight",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSRight"
            },
            // Controller_DPadUp
            new string[]
            {
                "Global\\Controller\\Windows\\DPadUp",
                "Global\\Controller\\PS4\\DPadUp",
                "Global\\Controller\\PS4\\DPadUp",
                "Global\\Controller\\PS4\\DPadUp",
                "Global\\Controller\\XboxOne\\DPadUp",
                "Global\\Controller\\Switch\\DPadUp",
                "Global\\Controller\\Switch\\DPadUp",
                "Global\\Controller\\Switch\\DPadUp",
                "Global\\Controller\\Switch\\DPadUp"
            },
            // Controller_DPadDown
            new string[]
            {
                "Global\\Controller\\Windows\\DPadDown",
                "Global\\Controller\\PS4\\DPadDown",
                "Global\\Controller\\PS4\\DPadDown",
                "Global\\Controller\\PS4\\DPadDown",
                "Global\\Controller\\XboxOne\\DPadDown",
                "Global\\Controller\\Switch\\DPadDown",
                "Global\\Controller\\Switch\\DPadDown",
                "Global\\Controller\\Switch\\DPadDown",
                "Global\\Controller\\Switch\\DPadDown"
            },
            // Controller_DPadLeft
            new string[]
            {
                "Global\\Controller\\Windows\\DPadLeft",
                "Global\\Controller\\PS4\\DPadLeft",
                "Global\\Controller\\PS4\\DPadLeft",
                "Global\\Controller\\PS4\\DPadLeft",
                "Global\\Controller\\XboxOne\\DPadLeft",
                "Global\\Controller\\Switch\\DPadLeft",
                "Global\\Controller\\Switch\\DPadLeft",
                "Global\\Controller\\Switch\\DPadLeft",
                "Global\\Controller\\Switch\\DPadLeft"
            },
            // Controller_DPadRight
            new string[]
            {
                "Global\\Controller\\Windows\\DPadRight",
                "Global\\Controller\\PS4\\DPadRight",
                "Global\\Controller\\PS4\\DPadRight",
                "Global\\Controller\\PS4\\DPadRight",
                "Global\\Controller\\XboxOne\\DPadRight",
                "Global\\Controller\\Switch\\DPadRight",
                "Global\\Controller\\Switch\\DPadRight",
                "Global\\Controller\\Switch\\DPadRight",
                "Global\\Controller\\Switch\\DPadRight"
            },
            // D-Pad
            new string[]
            {
                "Global\\Controller\\Windows\\DPadIdle",
                "Global\\Controller\\PS4\\DPadIdle",
                "Global\\Controller\\PS4\\DPadIdle",
                "Global\\Controller\\PS4\\DPadIdle",
                "Global\\Controller\\XboxOne\\DPadIdle",
                "Global\\Controller\\Switch\\DPadIdle",
                "Global\\Controller\\Switch\\DPadIdle",
                "Global\\Controller\\Switch\\DPadIdle",
                "Global\\Controller\\Switch\\DPadIdle"
            },
             // Controller_LeftStick
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLS",
                "Global\\Controller\\PS4\\ButtonLS",
                "Global\\Controller\\PS4\\ButtonLS",
                "Global\\Controller\\PS4\\ButtonLS",
                "Global\\Controller\\XboxOne\\ButtonLS",
                "Global\\Controller\\Switch\\ButtonLS",
                "Global\\Controller\\Switch\\ButtonLS",
                "Global\\Controller\\Switch\\ButtonLS",
                "Global\\Controller\\Switch\\ButtonLS"
            },
            // Controller_RightStick
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRS",
                "Global\\Controller\\PS4\\ButtonRS",
                "Global\\Controller\\PS4\\ButtonRS",
                "Global\\Controller\\PS4\\ButtonRS",
                "Global\\Controller\\XboxOne\\ButtonRS",
                "Global\\Controller\\Switch\\ButtonRS",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRS"
            }
        };

        /// <summary>
        /// Flash versions of MENU_BUTTON_TEXTURES, read by Init with the same row and column
        /// indices, so the two tables must keep the same shape or Init goes out of range. In the
        /// tables as given, each empty flash slot sits where the normal slot is also empty.
        /// </summary>
        public static readonly string[][] MENU_BUTTON_FLASH_TEXTURES = new string[][]
        {
            // Controller_A
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonA_Selected",
                "Global\\Controller\\PS4\\ButtonA_Selected",
                "Global\\Controller\\PS4\\ButtonA_Selected",
                "Global\\Controller\\PS4\\ButtonA_Selected",
                "Global\\Controller\\XboxOne\\ButtonA_Selected",
                "Global\\Controller\\Switch\\ButtonB_Selected",
                "Global\\Controller\\Switch\\DirButtonsDown_Selected",
                "Global\\Controller\\Switch\\DirButtonsDown_Selected",
                "Global\\Controller\\Switch\\ButtonB_Selected"
            },
            // Controller_B
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonB_Selected",
                "Global\\Controller\\PS4\\ButtonB_Selected",
                "Global\\Controller\\PS4\\ButtonB_Selected",
                "Global\\Controller\\PS4\\ButtonB_Selected",
                "Global\\Controller\\XboxOne\\ButtonB_Selected",
                "Global\\Controller\\Switch\\ButtonA_Selected",
                "Global\\Controller\\Switch\\DirButtonsRight_Selected",
                "Global\\Controller\\Switch\\DirButtonsRight_Selected",
                "Global\\Controller\\Switch\\ButtonA_Selected"
            },
            // Controller_X
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonX_Selected",
                "Global\\Controller\\PS4\\ButtonX_Selected",
                "Global\\Controller\\PS4\\ButtonX_Selected",
                "Global\\Controller\\PS4\\ButtonX_Selected",
                "Global\\Controller\\XboxOne\\ButtonX_Selected",
                "Global\\Controller\\Switch\\ButtonY_Selected",
                "Global\\Controller\\Switch\\DirButtonsLeft_Selected",
                "Global\\Controller\\Switch\\DirButtonsLeft_Selected",
                "Global\\Controller\\Switch\\ButtonY_Selected"
            },
            // Controller_Y
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonY_Selected",
                "Global\\Controller\\PS4\\ButtonY_Selected",
                "Global\\Controller\\PS4\\ButtonY_Selected",
                "Global\\Controller\\PS4\\ButtonY_Selected",
                "Global\\Controller\\XboxOne\\ButtonY_Selected",
                "Global\\Controller\\Switch\\ButtonX_Selected",
                "Global\\Controller\\Switch\\DirButtonsUp_Selected",
                "Global\\Controller\\Switch\\DirButtonsUp_Selected",
                "Global\\Controller\\Switch\\ButtonX_Selected"
            },
            // Controller_Start
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonStart_Selected",
                "Global\\Controller\\PS4\\ButtonStart_Selected",
                "Global\\Controller\\PS4\\ButtonStart_Selected",
                "Global\\Controller\\PS5\\ButtonStart_Selected",
                "Global\\Controller\\XboxOne\\ButtonStart_Selected",
                "Global\\Controller\\Switch\\ButtonStart_Selected",
                "Global\\Controller\\Switch\\ButtonBack_Selected",
                "Global\\Controller\\Switch\\ButtonStart_Selected",
                "Global\\Controller\\Switch\\ButtonPlus_Selected"
            },
            // Controller_Back
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonBack_Selected",
                "Global\\Controller\\PS4\\ButtonBack_Selected",
                "Global\\Controller\\PS4\\ButtonShare_Selected",
                "Global\\Controller\\PS5\\ButtonShare_Selected",
                "Global\\Controller\\XboxOne\\ButtonBack_Selected",
                "Global\\Controller\\Switch\\ButtonBack_Selected",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonMinus_Selected"
            },
            // Controller_LeftShoulder
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLB_Selected",
                "Global\\Controller\\PS4\\ButtonLB_Selected",
                "Global\\Controller\\PS4\\ButtonLB_Selected",
                "Global\\Controller\\PS4\\ButtonLB_Selected",
                "Global\\Controller\\XboxOne\\ButtonLB_Selected",
                "Global\\Controller\\Switch\\ButtonLB_Selected",
                "Global\\Controller\\Switch\\ButtonSL_Selected",
                "Global\\Controller\\Switch\\ButtonSL_Selected",
                "Global\\Controller\\Switch\\ButtonLB_Selected"
            },
            // Controller_RightShoulder
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRB_Selected",
                "Global\\Controller\\PS4\\ButtonRB_Selected",
                "Global\\Controller\\PS4\\ButtonRB_Selected",
                "Global\\Controller\\PS4\\ButtonRB_Selected",
                "Global\\Controller\\XboxOne\\ButtonRB_Selected",
                "Global\\Controller\\Switch\\ButtonRB_Selected",
                "Global\\Controller\\Switch\\ButtonSR_Selected",
                "Global\\Controller\\Switch\\ButtonSR_Selected",
                "Global\\Controller\\Switch\\ButtonRB_Selected"
            },
            // Controller_LeftTrigger
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLT_Selected",
                "Global\\Controller\\PS4\\ButtonLT_Selected",
                "Global\\Controller\\PS4\\ButtonLT_Selected",
                "Global\\Controller\\PS4\\ButtonLT_Selected",
                "Global\\Controller\\XboxOne\\ButtonLT_Selected",
                "Global\\Controller\\Switch\\ButtonLT_Selected",
                "Global\\Controller\\Switch\\ButtonLT_Selected",
                "Global\\Controller\\Switch\\ButtonRB_Selected",
                "Global\\Controller\\Switch\\ButtonLT_Selected"
            },
            // Controller_RightTrigger
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRT_Selected",
                "Global\\Controller\\PS4\\ButtonRT_Selected",
                "Global\\Controller\\PS4\\ButtonRT_Selected",
                "Global\\Controller\\PS4\\ButtonRT_Selected",
                "Global\\Controller\\XboxOne\\ButtonRT_Selected",
                "Global\\Controller\\Switch\\ButtonRT_Selected",
                "Global\\Controller\\Switch\\ButtonLB_Selected",
                "Global\\Controller\\Switch\\ButtonRT_Selected",
                "Global\\Controller\\Switch\\ButtonRT_Selected"
            },
            // Controller_LeftStick
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSPressed_Selected",
                "Global\\Controller\\PS4\\ButtonL3_Selected",
                "Global\\Controller\\PS4\\ButtonL3_Selected",
                "Global\\Controller\\PS4\\ButtonL3_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSPressed_Selected",
                "Global\\Controller\\Switch\\ButtonLSPressed_Selected",
                "Global\\Controller\\Switch\\ButtonLSPressed_Selected",
                "Global\\Controller\\Switch\\ButtonLSPressed_Selected",
                "Global\\Controller\\Switch\\ButtonLSPressed_Selected"
            },
            // Controller_RightStick
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSPressed_Selected",
                "Global\\Controller\\PS4\\ButtonR3_Selected",
                "Global\\Controller\\PS4\\ButtonR3_Selected",
                "Global\\Controller\\PS4\\ButtonR3_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSPressed_Selected",
                "Global\\Controller\\Switch\\ButtonRSPressed_Selected",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSPressed_Selected"
            },
            // Controller_Guide
            new string[]
            {
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                "",
                ""
            },
            // Controller_LeftStickUp
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSUp_Selected",
                "Global\\Controller\\PS4\\ButtonLSUp_Selected",
                "Global\\Controller\\PS4\\ButtonLSUp_Selected",
                "Global\\Controller\\PS4\\ButtonLSUp_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSUp_Selected",
                "Global\\Controller\\Switch\\ButtonLSUp_Selected",
                "Global\\Controller\\Switch\\ButtonLSUp_Selected",
                "Global\\Controller\\Switch\\ButtonLSUp_Selected",
                "Global\\Controller\\Switch\\ButtonLSUp_Selected"
            },
            // Controller_LeftStickDown
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSDown_Selected",
                "Global\\Controller\\PS4\\ButtonLSDown_Selected",
                "Global\\Controller\\PS4\\ButtonLSDown_Selected",
                "Global\\Controller\\PS4\\ButtonLSDown_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSDown_Selected",
                "Global\\Controller\\Switch\\ButtonLSDown_Selected",
                "Global\\Controller\\Switch\\ButtonLSDown_Selected",
                "Global\\Controller\\Switch\\ButtonLSDown_Selected",
                "Global\\Controller\\Switch\\ButtonLSDown_Selected"
            },
            // Controller_LeftStickLeft
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSLeft_Selected",
                "Global\\Controller\\PS4\\ButtonLSLeft_Selected",
                "Global\\Controller\\PS4\\ButtonLSLeft_Selected",
                "Global\\Controller\\PS4\\ButtonLSLeft_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSLeft_Selected",
                "Global\\Controller\\Switch\\ButtonLSLeft_Selected",
                "Global\\Controller\\Switch\\ButtonLSLeft_Selected",
                "Global\\Controller\\Switch\\ButtonLSLeft_Selected",
                "Global\\Controller\\Switch\\ButtonLSLeft_Selected"
            },
            // Controller_LeftStickRight
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLSRight_Selected",
                "Global\\Controller\\PS4\\ButtonLSRight_Selected",
                "Global\\Controller\\PS4\\ButtonLSRight_Selected",
                "Global\\Controller\\PS4\\ButtonLSRight_Selected",
                "Global\\Controller\\XboxOne\\ButtonLSRight_Selected",
                "Global\\Controller\\Switch\\ButtonLSRight_Selected",
                "Global\\Controller\\Switch\\ButtonLSRight_Selected",
                "Global\\Controller\\Switch\\ButtonLSRight_Selected",
                "Global\\Controller\\Switch\\ButtonLSRight_Selected"
            },
            // Controller_RightStickUp
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSUp_Selected",
                "Global\\Controller\\PS4\\ButtonRSUp_Selected",
                "Global\\Controller\\PS4\\ButtonRSUp_Selected",
                "Global\\Controller\\PS4\\ButtonRSUp_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSUp_Selected",
                "Global\\Controller\\Switch\\ButtonRSUp_Selected",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSUp_Selected"
            },
            // Controller_RightStickDown
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSDown_Selected",
                "Global\\Controller\\PS4\\ButtonRSDown_Selected",
                "Global\\Controller\\PS4\\ButtonRSDown_Selected",
                "Global\\Controller\\PS4\\ButtonRSDown_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSDown_Selected",
                "Global\\Controller\\Switch\\ButtonRSDown_Selected",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSDown_Selected"
            },
            // Controller_RightStickLeft
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSLeft_Selected",
                "Global\\Controller\\PS4\\ButtonRSLeft_Selected",
                "Global\\Controller\\PS4\\ButtonRSLeft_Selected",
                "Global\\Controller\\PS4\\ButtonRSLeft_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSLeft_Selected",
                "Global\\Controller\\Switch\\ButtonRSLeft_Selected",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSLeft_Selected"
            },
            // Controller_RightStickRight
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRSRight_Selected",
                "Global\\Controller\\PS4\\ButtonRSRight_Selected",
                "Global\\Controller\\PS4\\ButtonRSRight_Selected",
                "Global\\Controller\\PS4\\ButtonRSRight_Selected",
                "Global\\Controller\\XboxOne\\ButtonRSRight_Selected",
                "Global\\Controller\\Switch\\ButtonRSRight_Selected",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRSRight_Selected"
            },
            // Controller_DPadUp
            new string[]
            {
                "Global\\Controller\\Windows\\DPadUp_Selected",
                "Global\\Controller\\PS4\\DPadUp_Selected",
                "Global\\Controller\\PS4\\DPadUp_Selected",
                "Global\\Controller\\PS4\\DPadUp_Selected",
                "Global\\Controller\\XboxOne\\DPadUp_Selected",
                "Global\\Controller\\Switch\\DPadUp_Selected",
                "Global\\Controller\\Switch\\DPadUp_Selected",
                "Global\\Controller\\Switch\\DPadUp_Selected",
                "Global\\Controller\\Switch\\DPadUp_Selected"
            },
            // Controller_DPadDown
            new string[]
            {
                "Global\\Controller\\Windows\\DPadDown_Selected",
                "Global\\Controller\\PS4\\DPadDown_Selected",
                "Global\\Controller\\PS4\\DPadDown_Selected",
                "Global\\Controller\\PS4\\DPadDown_Selected",
                "Global\\Controller\\XboxOne\\DPadDown_Selected",
                "Global\\Controller\\Switch\\DPadDown_Selected",
                "Global\\Controller\\Switch\\DPadDown_Selected",
                "Global\\Controller\\Switch\\DPadDown_Selected",
                "Global\\Controller\\Switch\\DPadDown_Selected"
            },
            // Controller_DPadLeft
            new string[]
            {
                "Global\\Controller\\Windows\\DPadLeft_Selected",
                "Global\\Controller\\PS4\\DPadLeft_Selected",
                "Global\\Controller\\PS4\\DPadLeft_Selected",
                "Global\\Controller\\PS4\\DPadLeft_Selected",
                "Global\\Controller\\XboxOne\\DPadLeft_Selected",
                "Global\\Controller\\Switch\\DPadLeft_Selected",
                "Global\\Controller\\Switch\\DPadLeft_Selected",
                "Global\\Controller\\Switch\\DPadLeft_Selected",
                "Global\\Controller\\Switch\\DPadLeft_Selected"
            },
            // Controller_DPadRight
            new string[]
            {
                "Global\\Controller\\Windows\\DPadRight_Selected",
                "Global\\Controller\\PS4\\DPadRight_Selected",
                "Global\\Controller\\PS4\\DPadRight_Selected",
                "Global\\Controller\\PS4\\DPadRight_Selected",
                "Global\\Controller\\XboxOne\\DPadRight_Selected",
                "Global\\Controller\\Switch\\DPadRight_Selected",
                "Global\\Controller\\Switch\\DPadRight_Selected",
                "Global\\Controller\\Switch\\DPadRight_Selected",
                "Global\\Controller\\Switch\\DPadRight_Selected"
            },
            //D-pad
            new string[]
            {
                "Global\\Controller\\Windows\\DPadIdle_Selected",
                "Global\\Controller\\PS4\\DPadIdle_Selected",
                "Global\\Controller\\PS4\\DPadIdle_Selected",
                "Global\\Controller\\PS4\\DPadIdle_Selected",
                "Global\\Controller\\XboxOne\\DPadIdle_Selected",
                "Global\\Controller\\Switch\\DPadIdle_Selected",
                "Global\\Controller\\Switch\\DPadIdle_Selected",
                "Global\\Controller\\Switch\\DPadIdle_Selected",
                "Global\\Controller\\Switch\\DPadIdle_Selected"
            },
             // Controller_LeftStick
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonLS_Selected",
                "Global\\Controller\\PS4\\ButtonLS_Selected",
                "Global\\Controller\\PS4\\ButtonLS_Selected",
                "Global\\Controller\\PS4\\ButtonLS_Selected",
                "Global\\Controller\\XboxOne\\ButtonLS_Selected",
                "Global\\Controller\\Switch\\ButtonLS_Selected",
                "Global\\Controller\\Switch\\ButtonLS_Selected",
                "Global\\Controller\\Switch\\ButtonLS_Selected",
                "Global\\Controller\\Switch\\ButtonLS_Selected"
            },
            // Controller_RightStick
            new string[]
            {
                "Global\\Controller\\Windows\\ButtonRS_Selected",
                "Global\\Controller\\PS4\\ButtonRS_Selected",
                "Global\\Controller\\PS4\\ButtonRS_Selected",
                "Global\\Controller\\PS4\\ButtonRS_Selected",
                "Global\\Controller\\XboxOne\\ButtonRS_Selected",
                "Global\\Controller\\Switch\\ButtonRS_Selected",
                "",
                "",
                "Global\\Controller\\Switch\\ButtonRS_Selected"
            }
        };

        /// <summary>
        /// Icons drawn inside a key cap in place of a text label. The order must match the
        /// KeyboardIcons enum, because Render and MeasureButton index this array with
        /// (int)KeyboardIcons.
        /// </summary>
        public static readonly string[] KEYBOARD_ICON_TEXTURES = new string[]
        {
            "Global\\Controller\\Windows\\KeyLeftArrowIcon",
            "Global\\Controller\\Windows\\KeyRightArrowIcon",
            "Global\\Controller\\Windows\\KeyUpArrowIcon",
            "Global\\Controller\\Windows\\KeyDownArrowIcon",
            "Global\\Controller\\Windows\\KeyBackSpaceIcon",
            "Global\\Controller\\Windows\\KeyLeftShiftIcon",
            "Global\\Controller\\Windows\\KeyRightShiftIcon",
            "Global\\Controller\\Windows\\KeySpaceIcon"
        };

        /// <summary>
        /// Pieces of the key cap: a left edge, a middle piece drawn at the label's width, and a
        /// right edge. The order matches KeyboardBackgroundPieces, which is used as the index.
        /// </summary>
        public static readonly string[] KEYBOARD_BACKGROUND_TEXTURES = new string[]
        {
            "Global\\Controller\\Windows\\KeyBackgroundLeftEdge",
            "Global\\Controller\\Windows\\KeyBackgroundMiddle",
            "Global\\Controller\\Windows\\KeyBackgroundRightEdge"
        };

        /// <summary>
        /// Flash versions of the key cap pieces, loaded in the same loop as
        /// KEYBOARD_BACKGROUND_TEXTURES and so indexed the same way; both arrays must keep the same
        /// length.
        /// </summary>
        public static readonly string[] KEYBOARD_BACKGROUND_FLASH_TEXTURES = new string[]
        {
            "Global\\Controller\\Windows\\KeyBackgroundLeftEdgeFlash",
            "Global\\Controller\\Windows\\KeyBackgroundMiddleFlash",
            "Global\\Controller\\Windows\\KeyBackgroundRightEdgeFlash"
        };

        /// <summary>
        /// Mouse prompt textures, loaded by index in Init together with
        /// MOUSE_ACTION_FLASH_TEXTURES, which must be at least as long as this array.
        /// </summary>
        public static readonly string[] MOUSE_ACTION_TEXTURES = new string[]
        {
            "Global\\Controller\\Windows\\MouseMove",
            "Global\\Controller\\Windows\\MouseLeftClick",
            "Global\\Controller\\Windows\\MouseRightClick"
        };

        public static readonly string[] MOUSE_ACTION_FLASH_TEXTURES = new string[]
        {
            "Global\\Controller\\Windows\\MouseMoveFlash",
            "Global\\Controller\\Windows\\MouseLeftClickFlash",
            "Global\\Controller\\Windows\\MouseRightClickFlash"
        };

        /// <summary>
        /// Labels printed on key caps for keys whose enum name is too long or is not a visible
        /// symbol. Any key missing from this table falls back to its Keys enum name in
        /// GetKeyNiceName. Top-row digits and numpad digits get the same label, so a prompt for D3
        /// and one for NumPad3 look the same.
        /// </summary>
        public static readonly Dictionary<Keys, string> KEY_NICE_NAMES = new Dictionary<Keys, string>
        {
            {Keys.Escape, "Esc"},
            {Keys.LeftShift, "L. Shift"},
            {Keys.RightShift, "R. Shift"},
            {Keys.LeftAlt, "L. Alt"},
            {Keys.RightAlt, "R. Alt"},
            {Keys.LeftControl, "L. Ctrl"},
            {Keys.RightControl, "R. Ctrl"},
            {Keys.Insert, "Ins"},
            {Keys.Delete, "Del"},
            {Keys.PageUp, "Page Up"},
            {Keys.PageDown, "Page Down"},
            {Keys.OemComma, ","},
            {Keys.OemPeriod, "."},
            {Keys.OemQuestion, "?"},
            {Keys.OemSemicolon, ";"},
            {Keys.OemOpenBrackets, "["},
            {Keys.OemCloseBrackets, "]"},
            {Keys.OemQuotes, "'"},
            {Keys.OemPipe, "|"},
            {Keys.OemBackslash, "\\"},
            {Keys.OemMinus, "-"},
            {Keys.OemPlus, "+"},
            {Keys.OemTilde, "~"},
            {Keys.NumPad0, "0"},
            {Keys.NumPad1, "1"},
            {Keys.NumPad2, "2"},
            {Keys.NumPad3, "3"},
            {Keys.NumPad4, "4"},
            {Keys.NumPad5, "5"},
            {Keys.NumPad6, "6"},
            {Keys.NumPad7, "7"},
            {Keys.NumPad8, "8"},
            {Keys.NumPad9, "9"},
            {Keys.D0, "0"},
            {Keys.D1, "1"},
            {Keys.D2, "2"},
            {Keys.D3, "3"},
            {Keys.D4, "4"},
            {Keys.D5, "5"},
            {Keys.D6, "6"},
            {Keys.D7, "7"},
            {Keys.D8, "8"},
            {Keys.D9, "9"}
        };

        /// <summary>
        /// Lists, for some keys, other keys that stand for the same key: Back for Delete,
        /// RightShift for LeftShift, and the numpad digit for each top-row digit. Each value is an
        /// array, so a key can have more than one alternative.
        /// </summary>
        public static readonly Dictionary<Keys, Keys[]> KEY_ALTERNATIVES = new Dictionary<Keys, Keys[]>()
        {
            {Keys.Delete, new []{Keys.Back}},
            {Keys.LeftShift, new []{Keys.RightShift}},
            {Keys.D0, new []{Keys.NumPad0}},
            {Keys.D1, new []{Keys.NumPad1}},
            {Keys.D2, new []{Keys.NumPad2}},
            {Keys.D3, new []{Keys.NumPad3}},
            {Keys.D4, new []{Keys.NumPad4}},
            {Keys.D5, new []{Keys.NumPad5}},
            {Keys.D6, new []{Keys.NumPad6}},
            {Keys.D7, new []{Keys.NumPad7}},
            {Keys.D8, new []{Keys.NumPad8}},
            {Keys.D9, new []{Keys.NumPad9}},
        };

        /// <summary>
        /// Index into the key cap texture arrays. Count is the number of pieces.
        /// </summary>
        public enum KeyboardBackgroundPieces
        {
            LeftEdge = 0,
            Middle,
            RightEdge,
            Count
        }

        /// <summary>
        /// Index into _keyboardIconTextures. Count is returned by GetKeyboardIcon when a key has no
        /// icon, and the key is then labelled with text.
        /// </summary>
        public enum KeyboardIcons
        {
            LeftArrow = 0,
            RightArrow,
            UpArrow,
            DownArrow,
            Backspace,
            LeftShift,
            RightShift,
            Space,
            Count
        }

        /// <summary>
        /// Count is what GetMouseAction returns when a button has no mouse action.
        /// </summary>
        public enum MouseActions
        {
            Move = 0,
            LeftClick,
            MiddleClick,
            RightClick,
            Count
        }

        /// <summary>
        /// Holds a button image loaded from a file, with a scale that fits it to the width of the
        /// widest built-in button.
        /// </summary>
        private class CustomControllerButton
        {
            public Texture2D ButtonTexture { get; private set; }

            public float Scale { get; private set; }

            public Vector2 Size { get; private set; }

            /// <summary>
            /// The scale only ever shrinks an image. For example, a 128 by 64 image with maxWidth
            /// 64 gets Scale 0.5 and Size 64 by 32, while a 40 by 40 image keeps Scale 1. If
            /// maxWidth is 0 because Init has not yet run, any image gets Scale 0 and a zero Size.
            /// </summary>
            public CustomControllerButton(Texture2D texture, int maxWidth)
            {
                ButtonTexture = texture;

                Scale = 1;
                // The check uses a strict greater-than, so an image exactly as wide as maxWidth is
                // not scaled.
                if (ButtonTexture.Width > maxWidth)
                {
                    Scale = (float)maxWidth / (float)ButtonTexture.Width;
                }

                // Size is the drawn size that MeasureButton returns and that Render uses for a
                // custom button, after SyrirenMath.GetFloor has processed the scaled width and
                // height.
                Size = new Vector2(ButtonTexture.Width, ButtonTexture.Height) * Scale;
                Size = SyrirenMath.GetFloor(Size);
            }
        }

        /// <summary>
        /// Static, so the controller set here or through CurrentController is seen by every
        /// ButtonRender instance. In editor mode, Init replaces it with
        /// MenuController.DefaultController.
        /// </summary>
        private static MenuController _currentController = null;

        /// <summary>
        /// Built-in controller textures by [SyrirenButton][GamePadButtonType]. The inner arrays are
        /// created only in Init, so measuring or drawing a controller button before Init throws.
        /// </summary>
        private Texture2D[][] _buttonTextures = new Texture2D[MENU_BUTTON_TEXTURES.Length][];
        private Texture2D[][] _buttonFlashTextures = new Texture2D[MENU_BUTTON_TEXTURES.Length][];
        private Texture2D[] _keyboardIconTextures = new Texture2D[KEYBOARD_ICON_TEXTURES.Length];
        private Texture2D[] _keyboardBackgroundTextures = new Texture2D[KEYBOARD_BACKGROUND_TEXTURES.Length];
        private Texture2D[] _keyboardBackgroundFlashTextures = new Texture2D[KEYBOARD_BACKGROUND_TEXTURES.Length];
        private Texture2D[] _mouseActionTextures = new Texture2D[MOUSE_ACTION_TEXTURES.Length];
        private Texture2D[] _mouseActionFlashTextures = new Texture2D[MOUSE_ACTION_FLASH_TEXTURES.Length];
        /// <summary>
        /// Remaining flash time by [button][player]. A timer above zero means that button is shown
        /// flashing for that player. The inner arrays hold EngineSettings.Singleton.MaxPlayers
        /// entries and are created in Init.
        /// </summary>
        private float[][] _buttonFlashTimers = new float[(int)SyrirenButton.ControllerButtonCount][];
        /// <summary>
        /// Remaining flash time by [key][player], for 256 key values, matching KEYS_COUNT. Like
        /// _buttonFlashTimers, the inner arrays exist only after Init.
        /// </summary>
        private float[][] _keyFlashTimers = new float[256][];
        private Texture2D _keyboardEnterTexture;
        private Texture2D _keyboardEnterFlashTexture;
        /// <summary>
        /// Width of the widest built-in controller texture, found in Init. LoadCustomButton scales
        /// custom images down to this width, so it must be set before custom buttons are loaded.
        /// </summary>
        private int _widestButton;

        /// <summary>
        /// Custom button images keyed by SyrirenButton values at or above ControllerButtonCount.
        /// The first image loaded for an ID stays, because LoadCustomButton ignores IDs already
        /// present.
        /// </summary>
        private Dictionary<SyrirenButton, CustomControllerButton> _customButtons = new Dictionary<SyrirenButton, CustomControllerButton>();

        /// <summary>
        /// Player whose flash timers Render reads. It must be between 0 and MaxPlayers minus 1,
        /// because it indexes the timer arrays directly.
        /// </summary>
        public int CurrentPlayerID { get; set; }

        /// <summary>
        /// Stops Render from showing flashes, while Tick still detects presses and counts timers
        /// down. For controller buttons, ForceButtonFlashRendering overrides this.
        /// </summary>
        public bool DisableButtonFlashRendering { get; set; }

        /// <summary>
        /// Makes Render draw the flash texture for every built-in controller button whatever its
        /// timer. The keyboard path does not read it.
        /// </summary>
        public bool ForceButtonFlashRendering { get; set; }

        /// <summary>
        /// When set, Render moves each prompt by CorrectionToStayInFrame so that it stays inside
        /// EngineSettings.Singleton.GameResolution.
        /// </summary>
        public bool KeepInView { get; set; }

        /// <summary>
        /// Stops Tick from starting flashes from input. Existing timers keep counting down, and
        /// calls to FlashButton still start flashes.
        /// </summary>
        public bool DisableButtonFlashDetection { get; set; }

        /// <summary>
        /// COUNT means no override; any other value replaces the buttonType argument in
        /// MeasureButton and Render, so both measure and draw with the same type. FlashButton does
        /// not read it.
        /// </summary>
        public GamePadButtonType ForcedButtonType { get; set; } = GamePadButtonType.COUNT;

        /// <summary>
        /// Font for the text labels on key caps. The fontIndex passed to Render is separate and
        /// only sets the prompt's vertical placement against that font's text line.
        /// </summary>
        public Font.FontID KeyboardKeyFont { get; set; } = new FontID();

        /// <summary>
        /// Must run once before Measure, Render, Flash or Tick calls: it loads every texture
        /// through ContextManager.LoadContent and creates the timer arrays that the other methods
        /// index without checks.
        /// </summary>
        public void Init()
        {
            ContextManager contextManager = ContextManager.Singleton;

            //在编辑器中强制规定一个菜单控制器
            if (contextManager.EditorMode)
                _currentController = MenuController.DefaultController;

            // Both the normal and the flash arrays take their row lengths from
            // MENU_BUTTON_TEXTURES, which is why the flash table must have the same shape.
            for (int i = 0; i < MENU_BUTTON_TEXTURES.Length; i++)
            {
                _buttonTextures[i] = new Texture2D[MENU_BUTTON_TEXTURES[i].Length];
                _buttonFlashTextures[i] = new Texture2D[MENU_BUTTON_TEXTURES[i].Length];

                for (int j = 0; j < MENU_BUTTON_TEXTURES[i].Length; j++)
                {
                    // An empty path is skipped, so that slot stays null and is treated later as a
                    // button with no image for this button type.
                    if (MENU_BUTTON_TEXTURES[i][j].Length > 0)
                    {
                        _buttonTextures[i][j] = contextManager.LoadContent<Texture2D>(MENU_BUTTON_TEXTURES[i][j]);
                    }

                    // Only normal textures count toward _widestButton; flash textures are not
                    // measured.
                    if (_buttonTextures[i][j] != null)
                    {
                        _widestButton = Math.Max(_buttonTextures[i][j].Width, _widestButton);
                    }

                    if (MENU_BUTTON_FLASH_TEXTURES[i][j].Length > 0)
                    {
                        _buttonFlashTextures[i][j] = contextManager.LoadContent<Texture2D>(MENU_BUTTON_FLASH_TEXTURES[i][j]);
                    }
                }
            }

            for (int i = 0; i < KEYBOARD_ICON_TEXTURES.Length; i++)
            {
                _keyboardIconTextures[i] = contextManager.LoadContent<Texture2D>(KEYBOARD_ICON_TEXTURES[i]);
            }

            for (int i = 0; i < KEYBOARD_BACKGROUND_TEXTURES.Length; i++)
            {
                _keyboardBackgroundTextures[i] = contextManager.LoadContent<Texture2D>(KEYBOARD_BACKGROUND_TEXTURES[i]);
                _keyboardBackgroundFlashTextures[i] = contextManager.LoadContent<Texture2D>(KEYBOARD_BACKGROUND_FLASH_TEXTURES[i]);
            }

            _keyboardEnterTexture = contextManager.LoadContent<Texture2D>(KEYBOARD_ENTER_KEY_TEXTURE);
            _keyboardEnterFlashTexture = contextManager.LoadContent<Texture2D>(KEYBOARD_ENTER_KEY_FLASH_TEXTURE);

			for (int i = 0; i < MOUSE_ACTION_TEXTURES.Length; i++)
            {
                _mouseActionTextures[i] = contextManager.LoadContent<Texture2D>(MOUSE_ACTION_TEXTURES[i]);
                _mouseActionFlashTextures[i] = contextManager.LoadContent<Texture2D>(MOUSE_ACTION_FLASH_TEXTURES[i]);
            }

            // The timers are zeroed here so that nothing flashes on the first frame. The number of
            // players comes from EngineSettings at this moment, so a later change to MaxPlayers is
            // not reflected in these arrays.
            for (int i = 0; i < (int)SyrirenButton.ControllerButtonCount; i++)
            {
                _buttonFlashTimers[i] = new float[EngineSettings.Singleton.MaxPlayers];
                for (int j = 0; j < EngineSettings.Singleton.MaxPlayers; j++)
                {
                    _buttonFlashTimers[i][j] = 0;
                }
            }
            
            for (int i = 0; i < KEYS_COUNT; i++)
            {
                _keyFlashTimers[i] = new float[EngineSettings.Singleton.MaxPlayers];
                for (int j = 0; j < EngineSettings.Singleton.MaxPlayers; j++)
                {
                    _keyFlashTimers[i][j] = 0;
                }
            }
        }

        /// <summary>
        /// Returns the size the matching Render call draws, so callers can lay prompts out before
        /// drawing them. For the keyboard, the button value is read as a Keys value; otherwise it
        /// is a SyrirenButton value.
        /// </summary>
        public Vector2 MeasureButton(GamePadButtonType buttonType, int button)
        {
            // SyrirenButton.None means no prompt, so it takes up no space and is not drawn.
            if (button == (int)SyrirenButton.None)
            {
                return Vector2.Zero;
            }

            Renderer renderer = Renderer.Singleton;

            // The forced type is applied before any choice, matching Render, so a measured size
            // always fits what is drawn.
            if (ForcedButtonType != GamePadButtonType.COUNT)
            {
                buttonType = ForcedButtonType;
            }

            if (buttonType == GamePadButtonType.KEYBOARD)
            {
                MouseActions action = MouseActions.Count;

                if (action != MouseActions.Count)
                {
                    return new Vector2(_mouseActionTextures[(int)action].Width, _mouseActionTextures[(int)action].Height);
                }

                // The int is cast straight to Keys, so a keyboard prompt is identified by its Keys
                // value, not by a SyrirenButton.
                Keys key = (Keys)button;
                // Enter is as wide as its own texture but as tall as the middle key cap piece,
                // which is the height used for all other keys.
                if (key == Keys.Enter)
                {
                    return new Vector2(_keyboardEnterTexture.Width, _keyboardBackgroundTextures[(int)KeyboardBackgroundPieces.Middle].Height);
                }

                Keys keyScanCode = key;
                //由于现代笔记本电脑的键盘看不到外表上的scancode，所以把渲染的scancode换回keycode
                keyScanCode = Keyboard.GetKeyFromScancodeEXT(key);
                int middleWidth = 0;
                // A key with an icon is as wide as the icon; any other key is as wide as its text
                // label in KeyboardKeyFont, which comes from GetKeyNiceName.
                KeyboardIcons keyboardButton = GetKeyboardIcon(key);
                if (keyboardButton == KeyboardIcons.Count)
                {
                    middleWidth = (int)renderer.MeasureString(KeyboardKeyFont.GetFontIndex(), GetKeyNiceName(keyScanCode), false).X;
                }
                else
                {
                    middleWidth = _keyboardIconTextures[(int)keyboardButton].Width;
                }

                // Adds 4 to the label width, keeps at least 8, and then rounds down to an even
                // number. For example, a label 13 wide gives 17 and then 16; a label 3 wide gives
                // 7, raised to 8. Render uses the same formula, so measured and drawn widths
                // agree.
                middleWidth = Math.Max(middleWidth + 4, 8) / 2 * 2;

                // Total width is the middle width plus both edge pieces; for a label 16 wide with
                // edges 4 wide, the key measures 24 across.
                return new Vector2(middleWidth + _keyboardBackgroundTextures[(int)KeyboardBackgroundPieces.LeftEdge].Width + _keyboardBackgroundTextures[(int)KeyboardBackgroundPieces.RightEdge].Width, _keyboardBackgroundTextures[(int)KeyboardBackgroundPieces.Middle].Height);
            }
            else
            {
                // Values at or above ControllerButtonCount are custom buttons. One that was never
                // loaded measures as zero, matching Render, which draws nothing for it.
                if (button >= (int)SyrirenButton.ControllerButtonCount)
                {
                    if (_customButtons.ContainsKey((SyrirenButton)button))
                    {
                        return _customButtons[(SyrirenButton)button].Size;
                    }
                    else
                    {
                        return Vector2.Zero;
                    }
                }
                else
                {
                    // A built-in button with no image for this type, such as an empty table slot,
                    // measures as zero.
                    if (_buttonTextures[button][(int)buttonType] != null)
                    {
                        return new Vector2(_buttonTextures[button][(int)buttonType].Width, _buttonTextures[button][(int)buttonType].Height);
                    }
                    else
                    {
                        return Vector2.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Loads an image file as the icon for a custom button ID. Built-in IDs, IDs already
        /// loaded, missing files and a missing Renderer are all ignored without an error. The image
        /// is scaled down to _widestButton, so Init must run first.
        /// </summary>
        public void LoadCustomButton(SyrirenButton buttonID, string filename)
        {
            // IDs below ControllerButtonCount are drawn from the built-in tables and cannot be
            // replaced here.
            if ((int)buttonID < (int)SyrirenButton.ControllerButtonCount)
            {
                return;
            }

            // Returning here keeps the first image loaded for an ID; loading another file for the
            // same ID later has no effect.
            if (_customButtons.ContainsKey(buttonID))
            {
                return;
            }

            if (!File.Exists(filename))
            {
                return;
            }

            if (Renderer.Singleton == null)
            {
                return;
            }

            // The file is opened read-only with FileShare.Read, so other readers of the same file
            // are not blocked, and the stream is closed once Texture2D.FromStream has read it.
            Stream imageStreamThumbnail = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            Texture2D texButtonFile = Texture2D.FromStream(Renderer.Singleton.GraphicsDevice, imageStreamThumbnail);
            imageStreamThumbnail.Close();


            if (texButtonFile != null)
            {
                // The texture is stored with its fitted scale, so MeasureButton and Render use
                // Size without computing it again.
                _customButtons.Add(buttonID, new CustomControllerButton(texButtonFile, _widestButton));
            }
        }

        /// <summary>
        /// Reads and writes the static field, so setting it through any instance changes it for
        /// all.
        /// </summary>
        public MenuController CurrentController
        {
            get
            {
                return _currentController;
            }
            set
            {
                _currentController = value;
            }
        }

        /// <summary>
        /// Reports whether a controller button was just pressed by the given player. Players out of
        /// range, players without a controller, and players on a keyboard all give false, so
        /// keyboard input only reaches the key timers through DetectKeyFlash.
        /// </summary>
        private bool DetectButtonFlash(int playerID, SyrirenButton button)
        {
            List<PlayerInfo> players = PlayerManager.Singleton.Players;
            InputManagerBase inputManager = InputManagerBase.Singleton;

            if (playerID < 0 || playerID >= players.Count)
            {
                return false;
            }

            MainController controller = players[playerID].Controller;

            if (controller == null)
            {
                return false;
            }

            var source = controller.GetControllerType();
            var gamePadButtonType = controller.GetButtonType();

            // Keyboard players are left out here because their presses are tracked per key in
            // _keyFlashTimers.
            if (source == SyrirenInputType.Keyboard)
                return false;

            // The check is made for the player's own input source, so each player flashes only the
            // buttons pressed on their own controller.
            return InputManagerBase.Singleton.IsButtonJustPressed(source, button);
        }
        
        /// <summary>
        /// Reports whether a key was just pressed, but only for a player whose controller is the
        /// keyboard; players out of range or without a controller give false.
        /// </summary>
        private bool DetectKeyFlash(int playerID, Keys key)
        {
            List<PlayerInfo> players = PlayerManager.Singleton.Players;
            InputManagerBase inputManager = InputManagerBase.Singleton;

            if (playerID < 0 || playerID >= players.Count)
            {
                return false;
            }

            MainController controller = players[playerID].Controller;

            if (controller == null)
            {
                return false;
            }

            if (controller.GetControllerType() != SyrirenInputType.Keyboard)
                return false;

            // IsKeyJustPressed takes no player, so when more than one player is on the keyboard, a
            // key press starts the flash for each of them.
            return inputManager.IsKeyJustPressed(key);
        }

        /// <summary>
        /// Overwrites the timer rather than adding to it, so pressing a button again while it
        /// flashes restarts the full duration. The player ID is not checked and must be below
        /// MaxPlayers.
        /// </summary>
        private void FlashButton(int playerID, SyrirenButton button, float duration = BUTTON_FLASH_DURATION)
        {
            _buttonFlashTimers[(int)button][playerID] = duration;
        }
        
        /// <summary>
        /// Same as the button version, for the key timers; the key value must be below KEYS_COUNT.
        /// </summary>
        private void FlashKey(int playerID, Keys key, float duration = BUTTON_FLASH_DURATION)
        {
            _keyFlashTimers[(int)key][playerID] = duration;
        }

        /// <summary>
        /// Starts a flash by hand, for example when a prompt is triggered by something other than
        /// input. For the keyboard, the value is read as a Keys value; otherwise it is a
        /// SyrirenButton value.
        /// </summary>
        public void FlashButton(int playerID, GamePadButtonType buttonType, int button, float duration = BUTTON_FLASH_DURATION)
        {
            if (buttonType == GamePadButtonType.KEYBOARD)
            {
                FlashKey(playerID, (Keys)button, duration);
            }
            else
            {
                FlashButton(playerID, (SyrirenButton)button, duration);
            }
        }

        /// <summary>
        /// Starts the same flash on each button of the combo. An empty list does nothing.
        /// </summary>
        public void FlashButtonCombo(int playerID, GamePadButtonType buttonType, List<int> buttons, float duration = BUTTON_FLASH_DURATION)
        {
            foreach (var button in buttons)
            {
                FlashButton(playerID, buttonType, button, duration);
            }
        }

        /// <summary>
        /// Call once per frame. For each player slot up to MaxPlayers, it first starts flashes for
        /// buttons and keys just pressed, then counts every running timer down by deltaTime.
        /// </summary>
        public void Tick(float deltaTime)
        {
            for (int playerIndex = 0; playerIndex < EngineSettings.Singleton.MaxPlayers; playerIndex++)
            {
                for (SyrirenButton i = 0; i < SyrirenButton.ControllerButtonCount; i++)
                {
                    // Detection comes before the countdown, so a new flash loses deltaTime on the
                    // frame it starts. At deltaTime 1/60, 0.08 becomes about 0.063 on that frame,
                    // then 0.047, 0.030 and 0.013, and drops below zero on the fifth frame, so
                    // Render shows four flashing frames.
                    if (!DisableButtonFlashDetection)
                    {
                        if (DetectButtonFlash(playerIndex, i))
                        {
                            FlashButton(playerIndex, i);
                        }
                    }

                    // Only positive timers are counted down, so a timer stops at the first value
                    // at or below zero, which can be slightly negative, and never keeps
                    // decreasing.
                    if (_buttonFlashTimers[(int)i][playerIndex] > 0)
                    {
                        _buttonFlashTimers[(int)i][playerIndex] -= deltaTime;
                    }
                }

                // Every key value from 0 to KEYS_COUNT minus 1 is polled for every player, for 256
                // key checks per player each frame.
                for (Keys i = 0; (int)i < KEYS_COUNT; i++)
                {
                    if (!DisableButtonFlashDetection)
                    {
                        if (DetectKeyFlash(playerIndex, i))
                        {
                            FlashKey(playerIndex, i);
                        }
                    }

                    if (_keyFlashTimers[(int)i][playerIndex] > 0)
                    {
                        _keyFlashTimers[(int)i][playerIndex] -= deltaTime;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the label printed on a key cap. For example, OemComma gives ",", D3 gives "3",
        /// and a key not in KEY_NICE_NAMES such as F5 gives its enum name "F5".
        /// </summary>
        private string GetKeyNiceName(Keys key)
        {
            string result = "";
            // Key value 0 has no label of its own and is shown as "???". This check comes before
            // the table lookup.
            if (key == 0)
            {
                result = "???";
            }
            else if (!KEY_NICE_NAMES.TryGetValue(key, out result))
            {
                // TryGetValue sets result to null when the key is missing, so this fallback is
                // what keeps the label from being null.
                result = key.ToString();
            }

            return result;
        }
        
        /// <summary>
        /// Maps a controller button to the mouse action that stands for it: LeftStick gives Move,
        /// and every other button gives Count, meaning no mouse action.
        /// </summary>
        public MouseActions GetMouseAction(SyrirenButton button)
        {
            if (button == SyrirenButton.LeftStick)
            {
                return MouseActions.Move;
            }

            return MouseActions.Count;
        }
        
        /// <summary>
        /// Returns the offset to add to a rectangle at pos of the given size so that it fits inside
        /// GameResolution; a rectangle already inside gives zero. For example, with a width of
        /// 1280, pos.X of -6 gives +6, and pos.X of 1270 with size.X of 20 gives -10.
        /// </summary>
        private Vector2 CorrectionToStayInFrame(Vector2 pos, Vector2 size)
        {
            Vector2 currentPos = Vector2.Zero;

            var gameResolution = EngineSettings.Singleton.GameResolution;
            
            // The left and top edges are checked first, so a rectangle larger than the screen is
            // aligned to the left or top edge and its far side stays off screen.
            if (pos.X < 0)
            {
                currentPos.X = 0 - pos.X;
            }
            else if (pos.X + size.X > gameResolution.X)
            {
                currentPos.X = gameResolution.X - (pos.X + size.X);
            }

            if (pos.Y < 0)
            {
                currentPos.Y = 0 - pos.Y;
            }
            else if (pos.Y + size.Y > gameResolution.Y)
            {
                currentPos.Y = gameResolution.Y - (pos.Y + size.Y);
            }

            return currentPos;
        }

        /// <summary>
        /// Picks an icon for arrow keys, Backspace, both Shift keys and Space, after mapping the
        /// key through Keyboard.GetKeyFromScancodeEXT. Any other key gives Count, and the key cap
        /// then shows text from GetKeyNiceName.
        /// </summary>
        public KeyboardIcons GetKeyboardIcon(Keys key)
        {
            Keys keyScanCode = key;
            keyScanCode = Keyboard.GetKeyFromScancodeEXT(key);
            switch (keyScanCode)
            {
                case Keys.Left: return KeyboardIcons.LeftArrow;
                case Keys.Right: return KeyboardIcons.RightArrow;
                case Keys.Up: return KeyboardIcons.UpArrow;
                case Keys.Down: return KeyboardIcons.DownArrow;
                case Keys.Back: return KeyboardIcons.Backspace;
                case Keys.LeftShift: return KeyboardIcons.LeftShift;
                case Keys.RightShift: return KeyboardIcons.RightShift;
                case Keys.Space: return KeyboardIcons.Space;
                default: return KeyboardIcons.Count;
            }
        }

        /// <summary>
        /// Draws one prompt at pos and returns its screen rectangle, but only in editor mode; in a
        /// running game it returns Rectangle.Empty. The vertical position comes from the font at
        /// fontIndex: the icon is offset by HeightFromBaseLine minus BaseLine minus its own height
        /// minus 1, so a taller icon rises by its extra height. For example, 20, 14 and a height of
        /// 16 give -11, which draws the icon 11 pixels above pos.
        /// </summary>
        public Rectangle Render(GamePadButtonType buttonType, int button, int fontIndex, Vector2 pos, Renderer.Alignment alignment, Color color, float priority, bool forceTint = false)
        {
            if (button == (int)SyrirenButton.None)
            {
                return Rectangle.Empty;
            }

            if (ForcedButtonType != GamePadButtonType.COUNT)
            {
                buttonType = ForcedButtonType;
            }

            // The renderer's forced tint is saved here and restored at the end, so it must not be
            // changed by an early return in between. The only early return after this point, for
            // an unknown custom button, restores it first.
            Color? oldTint = null;
            if (forceTint)
            {
                oldTint = Renderer.Singleton.ForcedTint;
                Renderer.Singleton.ForcedTint = color;
            }

            Rectangle rect = Rectangle.Empty;

            Renderer renderer = Renderer.Singleton;

            // Flooring pos, and each correction later on, keeps the textures on whole pixels.
            pos = pos.GetFloor();
            
            // This font only sets vertical placement; key cap labels are drawn in KeyboardKeyFont.
            var fontInfo = renderer.FontManager.GetFontInfo(fontIndex);
            if (buttonType == GamePadButtonType.KEYBOARD)
            {
                // Reads the key timer of CurrentPlayerID, so the button value must be below
                // KEYS_COUNT. Only DisableButtonFlashRendering is checked here;
                // ForceButtonFlashRendering has no effect on keys.
                bool flash = !DisableButtonFlashRendering && _keyFlashTimers[button][CurrentPlayerID] > 0;

                MouseActions action = MouseActions.Count;

                if (action != MouseActions.Count)
                {
                    var texts = flash ? _mouseActionFlashTextures : _mouseActionTextures;
                    var correction = new Vector2(0, fontInfo.HeightFromBaseLine - fontInfo.BaseLine - texts[(int)action].Height - 1);
                    if (alignment == Renderer.Alignment.Centered)
                    {
                        correction.X -= texts[(int)action].Width / 2;
                    }
                    else if (alignment == Renderer.Alignment.Right)
                    {
                        correction.X -= texts[(int)action].Width;
                    }

                    correction = correction.GetFloor();

                    renderer.DrawTexture(texts[(int)action], Vector2.Zero, Vector2.Zero, pos + correction, Vector2.Zero, 0, Vector2.Zero, SpriteEffects.None, Color.White.WithAlphaByte(color.A), priority);

                    if (ContextManager.Singleton.EditorMode)
                    {
                        rect = SyrirenMath.OffsetExt(texts[(int)action].Bounds, pos + correction);
                    }
                }
                else
                {
                    // The flash pieces replace the normal pieces of the whole key cap, while the
                    // label changes color below.
                    var texts = flash ? _keyboardBackgroundFlashTextures : _keyboardBackgroundTextures;
                    int middleHeight = texts[(int)KeyboardBackgroundPieces.Middle].Height;
                    
                    Keys key = (Keys)button;
                    var keyFontInfo = KeyboardKeyFont.GetFontInfo();

                    // Unlike controller buttons, the key cap uses +1 here and then subtracts
                    // another pixel for normal keys or 5 for Enter, so a normal key ends up at
                    // HeightFromBaseLine minus BaseLine minus the middle piece height, and Enter
                    // sits 4 pixels higher than that.
                    var correction = new Vector2(0, fontInfo.HeightFromBaseLine - fontInfo.BaseLine - texts[(int)KeyboardBackgroundPieces.Middle].Height + 1);

                    // Enter is drawn as one texture with no label, matching MeasureButton's Enter
                    // size.
                    if (key == Keys.Enter)
                    {
                        Texture2D enterTex = flash ? _keyboardEnterFlashTexture : _keyboardEnterTexture;
                        if (alignment == Renderer.Alignment.Centered)
                        {
                            correction.X -= enterTex.Width / 2;
                        }
                        else if (alignment == Renderer.Alignment.Right)
                        {
                            correction.X -= enterTex.Width;
                        }

                        // The floor comes before the fixed pixel shift, so the shift does not
                        // change the rounding.
                        correction = correction.GetFloor();
                        correction.Y -= 5;

                        // The frame check uses the Enter texture's full size, so the whole key
                        // stays inside GameResolution.
                        if (KeepInView)
                        {
                            correction += CorrectionToStayInFrame(pos + correction, new Vector2(enterTex.Width, enterTex.Height));
                        }

                        renderer.DrawTexture(enterTex, Vector2.Zero, Vector2.Zero, pos + correction, Vector2.Zero, 0, Vector2.Zero, SpriteEffects.None, Color.White.WithAlphaByte(color.A), priority);
                        if (ContextManager.Singleton.EditorMode)
                        {
                            rect = SyrirenMath.OffsetExt(enterTex.Bounds, pos + correction);
                        }
                    }
                    else
                    {
                        // The label and icon are found again here in the same way as
                        // MeasureButton, so the middle width drawn matches the width measured.
                        Keys keyScanCode = key;
                        //由于现代笔记本电脑的键盘看不到外表上的scancode，所以把渲染的scancode换回keycode
                        keyScanCode = Keyboard.GetKeyFromScancodeEXT(key);
                        int middleWidth = 0;
                        string renderNormalText = GetKeyNiceName(keyScanCode);
                        KeyboardIcons keyboardIcon = GetKeyboardIcon(keyScanCode);
                        if (keyboardIcon == KeyboardIcons.Count)
                        {
                            middleWidth = (int)renderer.MeasureString(KeyboardKeyFont.GetFontIndex(), renderNormalText, false).X;
                        }
                        else
                        {
                            middleWidth = _keyboardIconTextures[(int)keyboardIcon].Width;
                        }

                        // Same padding and rounding to an even number as in MeasureButton; an icon
                        // 16 wide gives a middle width of 20.
                        middleWidth = Math.Max(middleWidth + 4, 8) / 2 * 2;

                        // Alignment uses the full cap width. For example, a middle of 16 with
                        // edges 4 and 4 gives 24, so Centered moves the cap 12 pixels left and
                        // Right moves it 24.
                        if (alignment == Renderer.Alignment.Centered)
                        {
                            correction.X -= (middleWidth + texts[(int)KeyboardBackgroundPieces.LeftEdge].Width + texts[(int)KeyboardBackgroundPieces.RightEdge].Width) / 2;
                        }
                        else if (alignment == Renderer.Alignment.Right)
                        {
                            correction.X -= middleWidth + texts[(int)KeyboardBackgroundPieces.LeftEdge].Width + texts[(int)KeyboardBackgroundPieces.RightEdge].Width;
                        }

                        correction = correction.GetFloor();
                        correction.Y -= 1;

                        if (KeepInView)
                        {
                            // The frame check uses the full cap width and the left edge height.
                            correction += CorrectionToStayInFrame(pos + correction, new Vector2(middleWidth + texts[(int)KeyboardBackgroundPieces.LeftEdge].Width + texts[(int)KeyboardBackgroundPieces.RightEdge].Width, texts[(int)KeyboardBackgroundPieces.LeftEdge].Height));
                        }

                        // The three pieces sit side by side: the left edge at the corrected
                        // position, the middle piece right after it, and the right edge after the
                        // middle width. Each is drawn with white and only the caller's alpha, so
                        // the caller's red, green and blue do not change the cap itself.
                        renderer.DrawTexture(texts[(int)KeyboardBackgroundPieces.LeftEdge], Vector2.Zero, Vector2.Zero, pos + correction, Vector2.Zero, 0, Vector2.Zero, SpriteEffects.None, Color.White.WithAlphaByte(color.A), priority);
                        // The middle piece is drawn at middleWidth by middleHeight, which is how
                        // one texture covers labels of any width.
                        renderer.DrawTexture(
                            texts[(int)KeyboardBackgroundPieces.Middle], Vector2.Zero, new Vector2(middleWidth, middleHeight), pos + correction + texts[(int)KeyboardBackgroundPieces.LeftEdge].Width * Vector2.UnitX,
                            new Vector2(middleWidth, middleHeight), 0, Vector2.Zero, SpriteEffects.None, Color.White.WithAlphaByte(color.A), priority);
                        // The right edge starts at the left edge width plus middleWidth, so it
                        // joins the end of the middle piece with no gap.
                        renderer.DrawTexture(
                            texts[(int)KeyboardBackgroundPieces.RightEdge], Vector2.Zero, Vector2.Zero,
                            pos + correction + (texts[(int)KeyboardBackgroundPieces.LeftEdge].Width + middleWidth) * Vector2.UnitX, Vector2.Zero, 0, Vector2.Zero, SpriteEffects.None, Color.White.WithAlphaByte(color.A), priority);

                        if (ContextManager.Singleton.EditorMode)
                        {
                            rect = SyrirenMath.OffsetExt(texts[(int)KeyboardBackgroundPieces.LeftEdge].Bounds, pos + correction);
                            rect = Rectangle.Union(rect, SyrirenMath.OffsetExt(texts[(int)KeyboardBackgroundPieces.LeftEdge].Bounds, pos + correction));
                            rect = Rectangle.Union(rect, SyrirenMath.OffsetExt(texts[(int)KeyboardBackgroundPieces.LeftEdge].Bounds, pos + correction));
                        }

                        // Moves the label or icon 2 pixels down inside the cap.
                        Vector2 textCorrection = new Vector2(0, 2);
                        // The caller's red, green and blue are replaced here: the label is RGB 255
                        // while flashing and RGB 178 otherwise, and only the caller's alpha is
                        // kept.
                        if (flash)
                        {
                            color = new Color(255, 255, 255, (int)color.A);
                        }
                        else
                        {
                            color = new Color(178, 178, 178, (int)color.A);
                        }

                        // A forced tint is taken off the renderer for the label and folded into
                        // its color by hand, then put back at the end of this branch. With
                        // forceTint set, this tint is the caller's color, so the cap is tinted by
                        // the renderer while the label gets the caller's color times its grey.
                        Color? savedTint = renderer.ForcedTint;
                        if (savedTint != null)
                        {
                            Color tint = savedTint.Value;
                            renderer.ForcedTint = null;
                            // Each channel is multiplied by the tint's channel over 255. For
                            // example, a grey label of 178 with a tint of red 255 and green 0 gets
                            // red 178 and green 0; alpha stays the label's own.
                            color = new Color((int)((float)color.R * (float)tint.R / (float)0xFF),
                                (int)((float)color.G * (float)tint.G / (float)0xFF),
                                (int)((float)color.B * (float)tint.B / (float)0xFF),
                                (int)((float)color.A));
                        }
                        // An icon is centered in the middle piece: the left edge width plus
                        // (middleWidth + 1) / 2 minus half the icon width. For an icon 16 wide
                        // with middleWidth 20, that is 10 minus 8, so the icon starts 2 pixels
                        // past the left edge.
                        if (keyboardIcon != KeyboardIcons.Count)
                        {
                            Texture2D keyboardButton = _keyboardIconTextures[(int)keyboardIcon];
                            renderer.DrawTexture(keyboardButton, Vector2.Zero, Vector2.Zero, pos + correction + (texts[(int)KeyboardBackgroundPieces.LeftEdge].Width + (middleWidth + 1) / 2 - keyboardButton.Width / 2) * Vector2.UnitX + textCorrection, Vector2.Zero, 0, Vector2.Zero, SpriteEffects.None, color, priority);
                        }
                        else
                        {
                            // Text is centered at half the middle width past the left edge and 8
                            // pixels down, plus the 2 pixel textCorrection, in KeyboardKeyFont.
                            renderer.DrawTextAligned(KeyboardKeyFont.GetFontIndex(), pos + correction + new Vector2(middleWidth / 2 + texts[(int)KeyboardBackgroundPieces.LeftEdge].Width, 8) + textCorrection, renderNormalText, color, Color.Transparent, Renderer.Alignment.Centered, 1, priority, false);
                        }
                        // Puts back the tint taken off at the start of this branch, so the
                        // caller's forced tint is still in place when Render restores its own at
                        // the end.
                        renderer.ForcedTint = savedTint;
                    }
                }
            }
            else
            {
                // For controller prompts, the texture and the drawn size are chosen first, then
                // placed with the same vertical formula as in the keyboard path.
                Texture2D button_texture = null;
                int renderWidth = 0;
                int renderHeight = 0;

                // A custom button is drawn at its scaled Size, not at the texture's own size.
                if (button >= (int)SyrirenButton.ControllerButtonCount)
                {
                    if (_customButtons.ContainsKey((SyrirenButton)button))
                    {
                        CustomControllerButton customButton = _customButtons[(SyrirenButton)button];
                        renderHeight = (int)customButton.Size.Y;
                        renderWidth = (int)customButton.Size.X;
                        button_texture = customButton.ButtonTexture;
                    }
                    else
                    {
                        if (forceTint)
                        {
                            Renderer.Singleton.ForcedTint = oldTint;
                        }
                        return rect;
                    }
                }
                else
                {
                    button_texture = _buttonTextures[button][(int)buttonType];
                    // Because && binds tighter than ||, ForceButtonFlashRendering shows the flash
                    // texture even when DisableButtonFlashRendering is set or the timer has run
                    // out.
                    if (_buttonFlashTimers[button][CurrentPlayerID] > 0 && !DisableButtonFlashRendering || ForceButtonFlashRendering)
                    {
                        button_texture = _buttonFlashTextures[button][(int)buttonType];
                    }

                    // A null texture, from an empty table slot, leaves the size at zero, and
                    // nothing is drawn below.
                    if (button_texture != null)
                    {
                        renderWidth = button_texture.Width;
                        renderHeight = button_texture.Height;
                    }
                }

                // Uses the drawn height, so a scaled custom button sits by its scaled height.
                var correction = new Vector2(0, fontInfo.HeightFromBaseLine - fontInfo.BaseLine - renderHeight - 1);
                if (alignment == Renderer.Alignment.Centered)
                {
                    correction.X -= renderWidth / 2;
                }
                else if (alignment == Renderer.Alignment.Right)
                {
                    correction.X -= renderWidth;
                }

                correction = correction.GetFloor();

                if (button_texture != null)
                {
                    if (KeepInView)
                    {
                        correction += CorrectionToStayInFrame(pos + correction, new Vector2(button_texture.Width, button_texture.Height));
                    }

                    // Drawn at renderWidth by renderHeight, which for a custom button is its
                    // fitted Size, with white and only the caller's alpha.
                    renderer.DrawTexture(button_texture, Vector2.Zero, Vector2.Zero, pos + correction, new Vector2(renderWidth, renderHeight), 0, Vector2.Zero, SpriteEffects.None, Color.White.WithAlphaByte(color.A), priority);
                    if (ContextManager.Singleton.EditorMode)
                    {
                        rect = SyrirenMath.OffsetExt(button_texture.Bounds, pos + correction);
                    }
                }
            }

            // Restores the tint saved at the start, so the ForcedTint set for this call does not
            // carry over to later drawing.
            if (forceTint)
            {
                Renderer.Singleton.ForcedTint = oldTint;
            }

            return rect;
        }

        /// <summary>
        /// Appends to resultButtonOffsets one x offset for each button, measured from the start of
        /// the combo, to the alignment point of that button; the list is not cleared first. For
        /// widths 20 and 30 and a "+" 6 wide, Left gives 0 and 26, Centered gives 10 and 41, and
        /// Right gives 20 and 56.
        /// </summary>
        public void GetButtonComboOffsets(GamePadButtonType buttonType, List<int> buttons, int fontIndex, Renderer.Alignment alignment, List<int> resultButtonOffsets)
        {
            Renderer renderer = Renderer.Singleton;
            int positionOffset = 0;
            Vector2 plusSize = renderer.MeasureString(fontIndex, COMBO_SEPARATOR, false);
            foreach (int button in buttons)
            {
                Vector2 buttonSize = MeasureButton(buttonType, button);

                int pos = positionOffset;
                // Right adds the full width, Centered half of it, and Left nothing, so each offset
                // is where that button's own Render call would place it with the same alignment.
                switch (alignment)
                {
                    case Renderer.Alignment.Centered:
                        pos += (int)buttonSize.X / 2;
                        break;
                    case Renderer.Alignment.Right:
                        pos += (int)buttonSize.X;
                        break;
                    case Renderer.Alignment.Left:
                        break;
                }

                resultButtonOffsets.Add(pos);
                // A separator width is added after each button, matching the "+" that
                // RenderButtonCombo draws before each button but the first.
                positionOffset += (int)buttonSize.X + (int)plusSize.X;
            }
        }

        /// <summary>
        /// Width is the sum of the button widths plus one separator between each pair; height is
        /// the tallest of the buttons and the separator. For widths 20 and 30 and a "+" 6 wide, the
        /// width is 56. An empty list gives zero.
        /// </summary>
        public Vector2 MeasureButtonCombo(GamePadButtonType buttonType, List<int> buttons, int fontIndex)
        {
            Renderer renderer = Renderer.Singleton;
            Vector2 size = Vector2.Zero;
            foreach (int button in buttons)
            {
                Vector2 buttonSize = MeasureButton(buttonType, button);
                size.X += buttonSize.X;
                size.Y = Math.Max(size.Y, buttonSize.Y);
            }

            // A single button has no separator, so its separator height does not count either.
            if (buttons.Count > 1)
            {
                Vector2 plusSize = renderer.MeasureString(fontIndex, COMBO_SEPARATOR, false);
                size.X += plusSize.X * (buttons.Count - 1);
                size.Y = Math.Max(size.Y, plusSize.Y);
            }

            return size;
        }

        /// <summary>
        /// Draws the buttons left to right with a "+" between each pair, placed as one block by
        /// alignment. Unlike Render, it always returns a rectangle: the combo's measured size, with
        /// its bottom at pos.Y.
        /// </summary>
        public Rectangle RenderButtonCombo(GamePadButtonType buttonType, List<int> buttons, int fontIndex, Vector2 pos, Renderer.Alignment alignment, Color color, float priority, bool forceTint = false)
        {
            Renderer renderer = Renderer.Singleton;

            // An empty list draws nothing and returns an empty rectangle.
            if (buttons.Count == 0)
            {
                return Rectangle.Empty;
            }

            // The whole combo is aligned at once from its measured width. For example, a combo 56
            // wide centered at x 100 starts at x 72, and each part is then drawn left-aligned from
            // there.
            Vector2 size = MeasureButtonCombo(buttonType, buttons, fontIndex);
            switch (alignment)
            {
                case Renderer.Alignment.Centered:
                    pos.X -= size.X / 2;
                    break;
                case Renderer.Alignment.Right:
                    pos.X -= size.X;
                    break;
                case Renderer.Alignment.Left:
                    break;
            }

            // The rectangle extends upward from pos by the combo height, because the prompts are
            // drawn above pos.
            Rectangle rect = new Rectangle((int)pos.X, (int)pos.Y - (int)size.Y, (int)size.X, (int)size.Y);

            bool needPlus = false;
            foreach (int button in buttons)
            {
                // The position is floored before each part, so every button and "+" starts on a
                // whole pixel.
                pos = pos.GetFloor();

                if (needPlus)
                {
                    var plusSize = renderer.MeasureString(fontIndex, "+", false);
                    // The "+" is raised by a quarter of the combo height, and the x position moves
                    // past it before the next button is drawn.
                    renderer.DrawText(fontIndex, pos - size.Y / 4 * Vector2.UnitY, "+", color, Color.Transparent, Color.Transparent, 1, priority);
                    pos.X += plusSize.X;
                }

                // Each button is drawn left-aligned at the current position because the alignment
                // was already applied to the whole combo; the rectangle Render returns is not
                // used.
                Render(buttonType, button, fontIndex, pos, Renderer.Alignment.Left, color, priority, forceTint);

                // The step uses MeasureButton, which gives the same width Render drew, so the next
                // "+" starts right after this button.
                pos.X += MeasureButton(buttonType, button).X;
                needPlus = true;
            }

            return rect;
        }
    }
}
