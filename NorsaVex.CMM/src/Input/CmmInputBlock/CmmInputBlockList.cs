/*
 * Non-generic list of input blocks that passes Configure, Activate and Deactivate on to every
 * block and looks up blocks and primary alarm limits by ID. Configure and Activate call every
 * block even after one fails, and report true only if all succeeded; an empty list counts as
 * success.
 */
using System;
using System.Collections;

using NorsaVex.CMM.Common;


namespace NorsaVex.CMM.Input.CmmInputBlock
{
  public class CmmInputBlockList : CollectionBase
  {
    #region Properties
    public CmmBaseInputBlock this[int idx]
    {
      get
      {
        // Indexes at or past the end return null instead of throwing; a negative index is passed
        // on to List.
        if ((List.Count > 0) && (idx < List.Count))
          return (CmmBaseInputBlock)List[idx];
        return null;
      }
    }
    #endregion
    #region Methods

    /// <summary>
    /// Null blocks are not stored and give -1 instead of a position.
    /// </summary>
    public int Add(CmmBaseInputBlock block)
    {
      if (block == null)
        return -1;
      return List.Add(block);
    }

    /// <summary>
    /// Returns the first block with a matching ID, so later duplicates are never found.
    /// </summary>
    public CmmBaseInputBlock InputBlockByID(int aID)
    {
      foreach (CmmBaseInputBlock item in List)
      {
        if (item.ID == aID)
          return item;
      }
      return null;
    }

    /// <summary>
    /// Searches only the alarm limits of PrimaryInputBlock items and returns the first limit whose
    /// ID matches.
    /// </summary>
    public KPrimaryLimit AlarmBlockByID(int aID)
    {
      foreach (CmmBaseInputBlock item in List)
      {
        if (item is PrimaryInputBlock)
        {
          PrimaryInputBlock piBlock = item as PrimaryInputBlock;
          if (piBlock.Alarms != null)
          {
            foreach (KPrimaryLimit alarm in piBlock.Alarms)
            {
              if (alarm.ID == aID)
                return alarm;
            }
          }
        }
      }
      return null;
    }

    public bool Configure(ILoggable owner)
    {
      if (Count == 0)
        return true;

      bool retValue = true;
      foreach (CmmBaseInputBlock item in this)
      {
        // &= still calls Configure on every block after a failure, which && would skip.
        retValue &= item.Configure(owner);
      }
      return retValue;
    }

    public bool Activate(KTimestamp activateTime)
    {
      if (Count == 0)
        return true;

      bool retValue = true;
      foreach (CmmBaseInputBlock item in this)
      {
        retValue &= item.Activate(activateTime);
      }
      return retValue;
    }

    public void Deactivate(KTimestamp deactivateTime)
    {
      if (Count == 0)
        return;

      foreach (CmmBaseInputBlock item in this)
      {
        item.Deactivate(deactivateTime);
      }
    }
    #endregion
  }
}
