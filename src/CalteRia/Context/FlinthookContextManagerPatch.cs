/*
 * Writes one fixed console line when SomeMethod runs; holds no state.
 */
#region

using System;

#endregion

namespace CalteRia.Context {
    internal class FlinthookContextManagerPatch {
        public void SomeMethod() {
            Console.WriteLine("Hooked into ContextManager Singleton!");
        }
    }
}
