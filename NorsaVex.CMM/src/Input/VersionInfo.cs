/*
 * Three-state version status: 0 invalid, 1 undefined, 2 valid.
 */
using NorsaVex.CMM.Common;
using NorsaVex.CMM.Input.CmmInputBlock;

namespace NorsaVex.CMM.Input
{
   public enum VersionInfo
  {  
    VersionInvalid = 0, 
    VersionUndefined = 1, 
    VersionValid = 2 
  };
}
