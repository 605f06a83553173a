using System;
using System.Collections.Generic;
using System.Threading;
using CalteRia.Context;

namespace CalteRia.Save
{
    /// <summary>
    /// Keeps the saves and carries out their requests (delete, load, save): on its own thread when
    /// ContextManager.ThreadedSaveSystem is set, else in Tick. Subclasses do the reading and writing.
    /// </summary>
    public abstract class SaveSystemBase
    {
        public static SaveSystemBase Singleton { get; set; }

        protected List<SaveBase> _saves = new List<SaveBase>();
        private Thread _thread;
        private volatile bool _running;

        protected SaveSystemBase()
        {
            Singleton = this;
        }

        /// <summary>Held while the saves are read or written.</summary>
        public object ThreadLock { get; } = new object();

        /// <summary>The folders the saves are kept under: CompanyName/GameName.</summary>
        public string CompanyName { get; set; } = "CalteRia";
        public string GameName { get; set; } = "Syriren";

        /// <summary>Set while a save is being written.</summary>
        public bool Saving { get; private set; }

        /// <summary>Set once no save is waiting for its first load.</summary>
        public bool Ready { get; private set; }

        /// <summary>Turns every save off (see SaveBase.SaveDisabled).</summary>
        public bool MasterSaveDisabled { get; set; }

        public void Init()
        {
            if (ContextManager.ThreadedSaveSystem && _thread == null)
            {
                _running = true;
                _thread = new Thread(() => { while (_running) { Process(); Thread.Sleep(20); } }) { Name = "Save System", IsBackground = true };
                _thread.Start();
            }
        }

        public void Uninit()
        {
            _running = false;
            _thread?.Join();
            _thread = null;
        }

        /// <summary>Carries out the requests when the save system has no thread of its own.</summary>
        public void Tick()
        {
            if (_thread == null)
                Process();
        }

        private void Process()
        {
            bool delete = false, load = false, save = false;
            lock (ThreadLock)
            {
                foreach (SaveBase s in _saves)
                {
                    delete |= s.RequestDelete;
                    load |= s.RequestLoad;
                    save |= s.RequestSave && !s.SaveDisabled;
                }
            }
            if (delete)
            {
                lock (ThreadLock)
                {
                    foreach (SaveBase s in _saves.ToArray())
                    {
                        if (s.RequestDelete)
                        {
                            s.RequestDelete = false;
                            DeleteSave(s);
                        }
                    }
                }
            }
            if (load)
                Load();
            if (save)
            {
                Saving = true;
                try { Save(); }
                finally { Saving = false; }
            }
            lock (ThreadLock)
                Ready = _saves.TrueForAll(s => !s.RequestLoad);
        }

        public void AddSave(SaveBase save)
        {
            lock (ThreadLock)
            {
                save.RequestLoad = true;
                _saves.Add(save);
                Ready = false;
            }
        }

        public void RequestSave(Type type)
        {
            lock (ThreadLock)
            {
                foreach (SaveBase save in _saves)
                {
                    if (type.IsInstanceOfType(save))
                        save.RequestSave = true;
                }
            }
        }

        /// <summary>The save of that type kept for that player.</summary>
        public T GetSaveOfType<T>(int playerIndex) where T : SaveBase
        {
            lock (ThreadLock)
                return (T)_saves.Find(s => s is T && s.PlayerIndex == playerIndex);
        }

        /// <summary>The saves of that type (or derived from it); when asked, only those whose load is
        /// done (read from their file, or fresh when there was none).</summary>
        public List<T> GetSavesOfType<T>(bool onlyLoaded = false) where T : SaveBase
        {
            var result = new List<T>();
            lock (ThreadLock)
            {
                foreach (SaveBase save in _saves)
                {
                    if (save is T typed && (!onlyLoaded || !save.RequestLoad))
                        result.Add(typed);
                }
            }
            return result;
        }

        protected virtual void DeleteSave(SaveBase save)
        {
        }

        protected virtual void Save()
        {
        }

        protected virtual void Load()
        {
        }
    }
}
