/*
 * Permission bits: Write, Modify, ManageUsers and ManageAccess are bits 0 to 3, Admin is 7, the
 * first three, and Owner is 15, all four.
 */
using System;

namespace Messaging.Shared.Models
{
    [Flags]
    public enum PermissionLevels
    {
        Read = 0b0000_0000,
        Write = 0b0000_0001,
        Modify = 0b0000_0010,
        ManageUsers = 0b0000_0100,
        ManageAccess = 0b0000_1000,

        ReadOnly = 0b0000,

        Guest = 0b0001,
        Admin = 0b0000_0111,
        Owner = 0b0000_1111,
        Full = Owner,
        Super = 0,
    }
}
