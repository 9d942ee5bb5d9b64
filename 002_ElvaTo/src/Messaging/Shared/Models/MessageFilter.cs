using System;
using System.Collections.Generic;

namespace Messaging.Shared.Models
{
    /// <summary>
    /// Which messages of a chat to show: a date range, the senders, a page size and the paging
    /// direction. Updated is raised when the range or the senders change.
    /// </summary>
    public class MessageFilter
    {
        private DateTime? _beginDate;
        private DateTime? _endDate;
        private List<string> _users;

        public event EventHandler Updated;

        public DateTime? BeginDate { get => _beginDate; set { _beginDate = value; Updated?.Invoke(this, EventArgs.Empty); } }
        public DateTime? EndDate { get => _endDate; set { _endDate = value; Updated?.Invoke(this, EventArgs.Empty); } }
        /// <summary>
        /// Sender user names; null or empty means every sender.
        /// </summary>
        public List<string> Users { get => _users; set { _users = value; Updated?.Invoke(this, EventArgs.Empty); } }
        public Directions Direction { get; set; }
        public int MaxCount { get; set; } = 100;

        public bool HasDateFilteringEnabled => BeginDate.HasValue || EndDate.HasValue;
        public bool HasFilteringEnabled => HasDateFilteringEnabled || Users?.Count > 0;

        public void ClearDateFiltering()
        {
            BeginDate = null;
            EndDate = null;
        }

        public MessageFilter Copy() => new MessageFilter { _beginDate = _beginDate, _endDate = _endDate, _users = _users == null ? null : new List<string>(_users), Direction = Direction, MaxCount = MaxCount };
    }
}
