/*
 * Holds one user's permission bits in one chat, keyed by ChatId and UserId together. Clone copies
 * all four fields.
 */
using System;
using Net.Shared.Property;
using SQLite;

namespace Messaging.Shared.Models
{
    public class ChatAccess : NotifyProperty
    {
        [PrimaryKey]
        public string ChatId { get; set; }
        [PrimaryKey]
        public string UserId { get; set; }
        public int Access { get; set; }
        public DateTime CreationDate { get; set; }

        public bool HasAccess(PermissionLevels level)
        {
            // True only if every bit of level is set in Access: with Access 3, level 2 passes and
            // level 4 fails.
            return (Access & ((int)level)) == ((int)level);
        }

        public ChatAccess Clone()
        {
            return new ChatAccess {ChatId = ChatId, UserId = UserId, Access = Access, CreationDate = CreationDate};
        }

        public ChatAccess()
        {
        }
    }
}
