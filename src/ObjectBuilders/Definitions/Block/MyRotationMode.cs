/*
 * Flags enum of rotation modes that combine bitwise. For example AroundAll is 8+16+32 = 56, All is
 * 1+2+4+56 = 63, and Full is 63+512 = 575.
 */
using System;

namespace Medieval.ObjectBuilders.Definitions.Block
{
  [Flags]
  public enum MyRotationMode
  {
    None = 0,
    X = 1,
    Y = 2,
    Z = 4,
    AroundX = 8,
    AroundY = 16,
    AroundZ = 32,
    AroundAll = AroundX | AroundY | AroundZ,
    RandomX = 64,
    RandomY = 128,
    RandomZ = 256,
    UnlockVertical = 512,
    UseOnlyUpForward = 1024,
    UseOnlyYawForward = 2048,
    UseOnlyYawUp = 4096,
    All = X | Y | Z | AroundAll,
    Full = All | UnlockVertical,
  }
}
