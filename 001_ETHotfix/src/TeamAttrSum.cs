/*
 * Keeps a running total of several PropertyValues in its own Value object, which callers hold and
 * pass on. Each source is added once by IID and subscribed to, and any change notification
 * recomputes the whole total. Add does not update the total, so Refresh must be called once after
 * the initial adds.
 */
using System.Collections.Generic;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 多个来源属性值的累加和，来源变化时自动重算。
    /// </summary>
    public sealed class TeamAttrSum : IValueChangeListener
    {
        private List<PropertyValue> m_Sources;
        private Dictionary<long, byte> m_SourceIds;

        public PropertyValue Value { get; private set; }

        public static TeamAttrSum Create()
        {
            var sum = new TeamAttrSum();
            sum.Value = PropertyValue.Create(Fix64.zero, true);
            sum.m_Sources = new List<PropertyValue>();
            sum.m_SourceIds = new Dictionary<long, byte>();
            return sum;
        }

        /// <summary>
        /// Returns false for a source whose IID is already held, so it is neither counted twice nor
        /// subscribed twice.
        /// </summary>
        public bool Add(PropertyValue source)
        {
            if (m_SourceIds.ContainsKey(source.IID))
            {
                return false;
            }
            m_SourceIds[source.IID] = 1;
            m_Sources.Add(source);
            ((IValueChangeSource)source).AddValueChangeListener(this);
            return true;
        }

        /// <summary>
        /// Recomputes from every source instead of adjusting by a delta; for example, sources of 3
        /// and 5 give 8.
        /// </summary>
        public void Refresh()
        {
            Fix64 total = Fix64.zero;
            for (int i = 0; i < m_Sources.Count; i++)
            {
                total += m_Sources[i].Value;
            }
            Value.Value = total;
        }

        void IValueChangeListener.OnValueChanged(object sender)
        {
            Refresh();
        }

        /// <summary>
        /// Unsubscribes from every source so they stop calling back into a disposed sum, then
        /// releases the owned Value.
        /// </summary>
        public void Dispose()
        {
            if (m_Sources != null)
            {
                for (int i = 0; i < m_Sources.Count; i++)
                {
                    ((IValueChangeSource)m_Sources[i]).RemoveValueChangeListener(this);
                }
                m_Sources.Clear();
                m_Sources = null;
            }
            m_SourceIds = null;
            if (Value != null)
            {
                Value.Dispose();
                Value = null;
            }
        }
    }
}
