using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace CalteRia.Cutscenes
{
    /// <summary>
    /// One step of a cutscene, applied to one of its casts. A blocking action holds the cutscene
    /// until it is done; the next action starts right away after one that is not.
    /// </summary>
    public abstract class CutsceneAction : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The cutscene the action belongs to.</summary>
        [Browsable(false), XmlIgnore]
        public Cutscene Cutscene { get; set; }

        /// <summary>The id of the cast the action applies to.</summary>
        [Category("General")]
        public Guid Cast { get; set; }

        [Category("General")]
        public bool IsBlocking { get; set; } = true;

        [Browsable(false)]
        public string CastName => Cutscene?.CastNameForId(Cast) ?? "";

        [Browsable(false), XmlIgnore]
        public CutsceneCast CastInstance => Cutscene?.GetCastInstance(Cast);

        [Browsable(false)]
        public bool IsStarted { get; private set; }

        [Browsable(false)]
        public bool IsEnded { get; private set; }

        /// <summary>Whether the action has finished its work; an action with no duration is done once started.</summary>
        [Browsable(false)]
        public virtual bool IsDone => IsStarted;

        /// <summary>The line the editor shows for the action.</summary>
        [Browsable(false)]
        public abstract string UIDisplay { get; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnSetProperty(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected void updateUIDisplay()
        {
            OnPropertyChanged(nameof(UIDisplay));
        }

        /// <summary>An action skipped by a fast-forward only sets its end state, in End.</summary>
        protected bool ShouldSkip(CutsceneCast cast, bool fastforward)
        {
            return fastforward;
        }

        /// <summary>Called once when the cutscene player starts up (before any Start).</summary>
        public virtual void Init()
        {
        }

        /// <summary>Reports to the validator what is wrong in the action's setup.</summary>
        public virtual void ValidateSetup(Context.ContextValidator validator)
        {
        }

        public virtual void Start(CutsceneCast cast, bool fastforward = false)
        {
            IsStarted = true;
            IsEnded = false;
        }

        public virtual void Tick(float deltaTime)
        {
        }

        public virtual void End(bool fastforward = false)
        {
            IsEnded = true;
        }

        public virtual void Uninit()
        {
            IsStarted = false;
            IsEnded = false;
        }

        public virtual void Read(BinaryReader reader)
        {
            Cast = NetworkHelper.ReadGuid(reader);
            IsBlocking = reader.ReadBoolean();
        }

        public virtual void Write(BinaryWriter writer)
        {
            NetworkHelper.Write(writer, Cast);
            writer.Write(IsBlocking);
        }
    }
}
