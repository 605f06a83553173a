/*
 * Waits until the context manager is no longer loading, reading its flags each time IsDone is
 * queried.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Input;
using CalteRia.Save;
using CalteRia.Scene;

namespace CalteRia.Cutscenes
{
    [DisplayName("Wait for context load")]
    public class WaitForContextLoadAction : CutsceneAction
    {
        public override bool IsDone
        {
            get
            {
                // In editor mode the wait is skipped, and the action is done at once.
                if (ContextManager.Singleton.EditorMode)
                {
                    return true;
                }
                return !ContextManager.Singleton.Loading;
            }
        }

        public override string UIDisplay => "Wait for the context to finish loading";
    }
}
