using CalteRia.Helper;
using CalteRia.Context;
using System.Collections.Generic;

namespace CalteRia.Data

{
    /// <summary>
    /// Loads render priorities from content and maps each ID to a value from 1 (first) down toward
    /// 0.
    /// </summary>
    public class RenderPriorityManager
    {
        private RenderPriorityInfo _defaultPriorityInfo;
        private float _priorityStep;
        private Dictionary<string, RenderPriorityInfo> _prioritiesByIDs = new Dictionary<string, RenderPriorityInfo>();
        private List<RenderPriorityInfo> _priorities = new List<RenderPriorityInfo>();
        public float PriorityStep
        {
            get => _priorityStep;
        }
        public void Init()
        {
            // Dictionary.Add throws on a duplicate or null ID. Calling Init twice without Uninit
            // also throws, because the same IDs are added again.
            foreach (RenderPriorityInfo priorityInfo in ContextManager.Singleton.LoadContent<RenderPriorityList>(@"Global\RenderPriorities", true, false).Items)
            {
                _priorities.Add(priorityInfo);
                _prioritiesByIDs.Add(priorityInfo.ID, priorityInfo);
            }

            // Example with 4 priorities: the step is 0.25, so the values are 1, 0.75, 0.5 and
            // 0.25. The last one never reaches 0. An empty list gives a step of 0 and skips the
            // loop.
            _priorityStep = _priorities.Count == 0 ? 0 : 1f / _priorities.Count;
            for (int i = 0; i < _priorities.Count; i++)
            {
                _priorities[i].PriorityValue = SyrirenMath.Clamp(1 - i * _priorityStep, 0, 1);
            }

            // Without a "Default" entry this is null, and GetDefaultRenderPriority returns 0.
            _defaultPriorityInfo = GetPriorityInfo("Default");
        }
        public void Uninit()
        {
            _priorities.Clear();
            _prioritiesByIDs.Clear();
        }

        public IEnumerable<string> GetPriorityIDs()
        {
            // Keys is a live view in dictionary order, not priority order.
            return _prioritiesByIDs.Keys;
        }

        public RenderPriorityInfo GetPriorityInfo(string id)
        {
            // Dictionary.TryGetValue throws on a null key, so null is handled first.
            if (id == null)
            {
                return null;
            }
            _prioritiesByIDs.TryGetValue(id, out RenderPriorityInfo priorityInfo);
            return priorityInfo;
        }
        /// <summary>
        /// Returns a value typically between and including 0 and 1 (0 would be the background) and is used for draw methods that sort elements based on priority. If null 0 is returned.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public float GetRenderPriority(string id)
        {
            RenderPriorityInfo info = GetPriorityInfo(id);
            if (info == null)
            {
                // An unknown ID gets 0, the same value as the background end.
                return 0;
            }
            return info.PriorityValue;
        }
        /// <summary>
        /// Returns the default priority info, or null if it does not exist.
        /// </summary>
        /// <returns></returns>
        public RenderPriorityInfo GetDefaultPriorityInfo()
        {
            return _defaultPriorityInfo;
        }
        /// <summary>
        /// Returns a value typically between and including 0 and 1 (0 would be the background) and is used for draw methods that sort elements based on priority. If the default priority info does not exist 0 is returned.
        /// </summary>
        /// <returns></returns>
        public float GetDefaultRenderPriority()
        {
            if(_defaultPriorityInfo == null)
            {
                return 0;
            }
            return _defaultPriorityInfo.PriorityValue;
        }
    }
}
