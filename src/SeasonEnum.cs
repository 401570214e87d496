using System;

// Distinct bits, tested with Season.IsSet.
[Flags]
public enum SeasonEnum
{
    SUMMER = 1,
    WINTER = 2
}
