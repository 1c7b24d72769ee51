/*
 * Serialized access permissions: keychain ids, individual ids, and a faction sharing flag that
 * starts true.
 */
using System.Collections.Generic;

namespace ObjectBuilders.Components
{
  public class MyAccessPermissionHelper_Serialized
  {
    public List<int> ActiveKeychains;
    public List<long> Individuals;
    public bool FactionSharing = true;
  }
}
