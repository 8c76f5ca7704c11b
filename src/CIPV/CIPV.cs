using System;
using UINT16 = System.UInt16;
using VOID = System.Object;
using ERET = CIPV.Cipv.eRet;


/**
* \brief This tool provides compatibility checks of instances respectively structures of T_Cipv
*/
namespace CIPV
{
  /// <summary> Actually common-ids-plus-version;
  /// this tells if two ids are equal, closer or unequal </summary>
  public class Cipv
  {
   /// <summary> The result of a comparison of T_Cipv pair </summary>
   public enum eRet
    {
      Ok = 0x00,                   // Local and remote are compatible
      Equal = Ok,                 // Same as of Ok
      NotComparable = 0x01,      // One of both versions is unknown (0)

      LocalMask     = 0x40,     // flag: local side concerned
      RemoteMask    = 0x80,    // flag: remote side concerned
      UpdateRecommendedMask = 0x1A,
      UpdateRequiredMask    = 0x0C,
      // Intern values
      LocalUpdateRecommended       = LocalMask | 0x02,
      LocalUpdateRequired          = LocalMask | 0x04,
      LocalNotPlausible            = LocalMask | 0x08,

      LocalLimitedDownComp         = LocalMask | 0x10,

      RemoteUpdateRecommended      = RemoteMask | 0x02,
      RemoteUpdateRequired         = RemoteMask | 0x04,
      RemoteNotPlausible           = RemoteMask | 0x08,

      RemoteLimitedDownComp        = RemoteMask | 0x10,
      
      UpdateMandatory   = 0xFE
    };

    /// <summary>Checks a pair; a recommended update on either side counts as Ok</summary>
    public Cipv.eRet YOURCipvCheck(Cipv.T_Pair tCipvPair)
    {
      Cipv.eRet eRet = tCipvPair.Compare();

      // NotComparable means one version is 0, meaning unknown, and that is let through as Ok.
      if (eRet == Cipv.eRet.Ok || eRet == Cipv.eRet.NotComparable)
        return Cipv.eRet.Ok;

      // UpdateMandatory is 0xFE, which has every mask bit set. It must be tested before the mask
      // tests, or it would also look like a required or recommended update.
      if (eRet != Cipv.eRet.UpdateMandatory) {
        // Required - Local
        if ((eRet & Cipv.eRet.UpdateRequiredMask) != 0) {
          // A remote-only required update falls through with its code unchanged.
          if ((eRet & Cipv.eRet.LocalMask)  == 0
            && (eRet & Cipv.eRet.RemoteMask) != 0) {



          }

        } else if ((eRet & Cipv.eRet.UpdateRecommendedMask) != 0) {
          // LimitedDownComp values carry 0x10, which is inside UpdateRecommendedMask, so they are
          // also turned into Ok on either side.
          if ((eRet & Cipv.eRet.LocalMask) != 0) { // * Local_thinksUpdateIsRecommended
            eRet = Cipv.eRet.Ok;

          } else if ((eRet & Cipv.eRet.RemoteMask) != 0) { // * Remote_thinksUpdateIsRecommended
            eRet = Cipv.eRet.Ok;
          }
        }
      }
      return eRet;
    }


    /// <summary>One entry of a version history:
    /// current version, down compatible version and match code</summary>
    public class T_Cipv
    {
      /// <summary>Increases with every version to step up</summary>
      public UINT16 usCurrVer;  // Version of this stuff
      /// <summary>Version down to, becomes lower if incompatibility to lower versions occurs</summary>
      public UINT16 usDownCompVer;  // Downwards Compatibility Version; max = usCurrVer
      /// <summary>Match code of this version; summed up over a history</summary>
      public UINT16 usMatchCode;  // Mixed Data; eg. a date code (see T_Date)

      public T_Cipv(params UINT16[] au16)
      {
        // Missing trailing values default to 0. For example, T_Cipv(3) gives Curr 3, Down 0, Match
        // 0.
        usCurrVer      = (UINT16)(au16.Length < 1 ? 0 : au16[0]);
        usDownCompVer  = (UINT16)(au16.Length < 2 ? 0 : au16[1]);
        usMatchCode    = (UINT16)(au16.Length < 3 ? 0 : au16[2]);
      }


      /// <summary>format: CURR,DOWN,MATCH</summary>
      public T_Cipv FMT(UINT16 C,UINT16 D,UINT16 M)
      {
        return new T_Cipv(C,D,M);
      }


      /// <summary>to terminate a list of occuring/times or changed/hist</summary>
      public T_Cipv HISTORY_END()
      {
        // A terminator entry has all three fields 0. SplitHistory recognises it by usCurrVer == 0.
        return new T_Cipv(new UINT16[3]);
      }


      /// <summary>direct binary assignment</summary>
      public T_Cipv Set(UINT16 usCurrVer, UINT16 usDownCompVer, UINT16 usMatchCode)
      {
        this.usCurrVer     = usCurrVer;
        this.usDownCompVer = usDownCompVer;
        this.usMatchCode   = usMatchCode;
        return this;
      }
    }


    private class History
    {
      /// <summary>Split and merge; do not do anything else than this here</summary>
      public T_Cipv[] SplitHistory(VOID pvHist, out UINT16 pusAmount)
      {
        T_HistoryV1 ptHist;
        T_Cipv[ ] patCipv;
        UINT16 usAmount = 0;

        pusAmount = usAmount;
        if (pvHist == null)
          return null;

        // A V1 history has no terminator. The copy gets one appended at index usAmount, while the
        // amount returned excludes it.
        if (pvHist is T_HistoryV1) {
          ptHist = (T_HistoryV1)pvHist;
          usAmount = (UINT16)ptHist.atCipv.Length;
          // A hypothetical example: a V1 history with 2 entries gives a 3-element array, with the
          // zero terminator at [2] and pusAmount 2.
          ptHist.atCipv.CopyTo(patCipv = new T_Cipv[usAmount + 1],0);
          patCipv[usAmount] = new T_Cipv(new UINT16[3]);

        } else if (pvHist is T_History
                || pvHist is T_Cipv[]) {
          patCipv = pvHist is T_History
            ? ((T_History)pvHist).atCipv
            : (T_Cipv[])pvHist;
          usAmount = (UINT16)patCipv.Length;

          // Only a single trailing zero entry is dropped. A T_History built by its constructor
          // always ends with one.
          if (usAmount > 0 && patCipv[usAmount - 1].usCurrVer == 0) {  // halting at 0?:usually
            usAmount--;
          }
        } else {
          // Any other type gives null and an amount of 0. Callers test the amount before indexing.
          return null;
        }
        pusAmount = usAmount;
        return patCipv;
      } // SplitHistory


      /// <summary>Full history list -> only its update-history-complements-list</summary>
      public T_Cipv[ ] GetFirstDownCompCipvOfCurrCipv(VOID pvHist)
      {
        if (pvHist == null)
          return null;

        T_Cipv[ ] patCipv = this.SplitHistory(pvHist, out UINT16 usAmount);
        T_Cipv[ ] cipvpartOfHistory;

        if (usAmount == 0)
          return null;

        // The walk goes back from the newest entry while usDownCompVer stays the same as the
        // newest one. For example, Down values 1,1,2,2 give the last two entries.
        UINT16 usDownCompVer = patCipv[usAmount - 1].usDownCompVer;
        UINT16 usX = usAmount;
        for (; usX > 0; usX--) {
          if (usDownCompVer != patCipv[usX - 1].usDownCompVer)
            break;
        }
        // This never returns an empty array, because the newest entry always matches itself.
        System.Array.Copy(patCipv, usX, cipvpartOfHistory = new T_Cipv[usAmount - usX], 0, usAmount - usX);
        return cipvpartOfHistory;
      } // GetFirstDownCompCipvOfCurrCipv


      /// <summary>Cipv-last of a list, also of an empty one</summary>
      public T_Cipv GetCurrCipv(VOID pvHist)
      {
        if (pvHist != null) {
          T_Cipv[] splitHistory = this.SplitHistory(pvHist, out UINT16 usAmount);
          if (usAmount != 0)
            return splitHistory[usAmount - 1];
        }
          // Null input, an unknown type and an empty history all give an all-zero entry.
          return new T_Cipv(new UINT16[3]);  // gently default 0s
      } // GetCurrCipv
    } // History


    /// <summary>T_Cipv-Version with dynamic element</summary>
    public class T_HistoryV1
    {
      public UINT16 usAmount;          // amount of entries
      public T_Cipv[ ] atCipv;

      public T_HistoryV1(params T_Cipv[] atC)
      {
        // usAmount is set once here and is not updated if atCipv is later replaced.
        this.atCipv = new T_Cipv[ usAmount = (UINT16)atC.Length ];
        atC.CopyTo(this.atCipv,0);
      }


      public T_Cipv[ ] GetFirstDownCompCipvOfCurrCipv(VOID pvHist)
      {
        return new History().GetFirstDownCompCipvOfCurrCipv(pvHist);
      }


      public T_Cipv GetCurrCipv(VOID pvHist)
      {
        return new History().GetCurrCipv(pvHist);
      }
    } // T_HistoryV1


    /// <summary>history-compound with fix element-count</summary>
    public class T_History
    {
      public T_Cipv[ ] atCipv;

      public T_History(params T_Cipv[] atC)
      {
        // One extra slot holds the all-zero terminator, so atCipv.Length is one more than the
        // number of entries.
        this.atCipv = new T_Cipv[ atC.Length + 1 ];             // history terminator below
        atC.CopyTo(this.atCipv,0);
        this.atCipv[atC.Length] = new T_Cipv(new UINT16[3]);  // History_End()
      }


      public T_Cipv[ ] GetFirstDownCompCipvOfCurrCipv(VOID pvHist)
      {
        return new History().GetFirstDownCompCipvOfCurrCipv(pvHist);
      }


      public T_Cipv GetCurrCipv(VOID pvHist)
      {
        return new History().GetCurrCipv(pvHist);
      }
    } // T_History


    /// <summary>same as T_Cipv but with current and downcompatibility plus of the calculated matchcode-sum</summary>
    public class T_Exchg
    {
      public UINT16 usCurrVer;
      public UINT16 usDownCompVer;
      public UINT16 usMatchCodeSum;      // sum of the match codes of a history


      public T_Exchg()
      {
        this.usCurrVer = this.usDownCompVer = this.usMatchCodeSum = 0;
      }


      public T_Exchg FromCipv(T_Cipv tCipv)
      {
        this.usCurrVer = tCipv.usCurrVer;

        this.usDownCompVer = tCipv.usDownCompVer;

        // A single entry's match code is taken as the sum of a history of one.
        this.usMatchCodeSum = tCipv.usMatchCode;
        return this;
      }


      /// <summary>to a Cipv with the match code sum as its match code</summary>
      public T_Cipv ToCipv()
      {
        return new T_Cipv(new[] {this.usCurrVer, this.usDownCompVer,
                                this.usMatchCodeSum });
      }


      // Local plus Remote compare, left to right
      public ERET Compare(T_Exchg t2ndExchg)
      {
        UINT16 usLocalCurr     = this.usCurrVer;      // me, this
        UINT16 usLocalDown     = this.usDownCompVer;

        UINT16 usRemoteCurr     = t2ndExchg.usCurrVer; // second
        UINT16 usRemoteDown     = t2ndExchg.usDownCompVer;

        // Any zero version counts as unknown. The 16-bit values are promoted to int, so the
        // product cannot overflow.
        if (usLocalCurr * usRemoteCurr == 0)
          return ERET.NotComparable;  // One of ids unknown/inits only
        if (usLocalCurr < usLocalDown)
          return ERET.LocalNotPlausible;
        if (usRemoteCurr < usRemoteDown)
          return ERET.RemoteNotPlausible;

        if (usRemoteCurr == usLocalCurr) {  // same versions
          if (usRemoteDown == usLocalDown) {  // same downcomps: check deeper
            // Equal versions but different match-code sums mean the histories differ.
            if (t2ndExchg.usMatchCodeSum != this.usMatchCodeSum)
              return ERET.UpdateMandatory;
            return ERET.Ok;                 // same all: ready-for-use

          } else if (usRemoteDown > usLocalDown) {
            return ERET.RemoteLimitedDownComp;

          } else {
            return ERET.LocalLimitedDownComp;
          }

        } else if (usRemoteCurr < usLocalCurr) {  // remote firmware is behind
          if (t2ndExchg.usMatchCodeSum != this.usMatchCodeSum)  // differing matchcodes
            return ERET.UpdateMandatory;

          // This is tested against the local down-compatible version. For example, local 5/3 and
          // remote 4 give Recommended, while remote 2 gives Required.
          return usRemoteCurr >= usLocalDown      // remote still within local down compatibility
            ? ERET.RemoteUpdateRecommended
            : ERET.RemoteUpdateRequired;
        } else {                                  // local firmware is behind
          if (t2ndExchg.usMatchCodeSum != this.usMatchCodeSum)  // differing matchcodes
            return ERET.UpdateMandatory;

          return usLocalCurr >= usRemoteDown // local still within remote down compatibility
            ? ERET.LocalUpdateRecommended
            : ERET.LocalUpdateRequired;
        }
      } // Compare


      public string ToHexStr()
      {
        // Each field is written as 4 upper-case hex digits, so the text is always 12 characters.
        // For example, 1,1,0x20 gives "000100010020".
        return string.Format("{0:X4}{1:X4}{2:X4}", this.usCurrVer, this.usDownCompVer, this.usMatchCodeSum);  // "Curr Down Match"
      }


      public T_Exchg FromHexStr(string szHexStr)
      {
        // A wrong length gives all zeros. A non-hex text of the right length makes Convert throw.
        if (szHexStr.Length != 12)
          return this.FromCipv(new T_Cipv(new UINT16[0]));  // 00

        this.usCurrVer = Convert.ToUInt16(szHexStr.Substring(0,4),16);

        this.usDownCompVer = Convert.ToUInt16(szHexStr.Substring(4,4),16);

        this.usMatchCodeSum = Convert.ToUInt16(szHexStr.Substring(8,4),16);
        return this;
      }


      public T_Exchg FromHistory(VOID pvHist)
      {
        T_Exchg tExchg = new T_Exchg();
        if (pvHist == null)
          return tExchg;

        History cipvHistory = new History();
        T_Cipv[ ] patCipv = cipvHistory.SplitHistory(pvHist,out UINT16 usAmount);
        if (usAmount == 0)
          return tExchg;

        tExchg.usCurrVer     = patCipv[usAmount - 1].usCurrVer;
        tExchg.usDownCompVer = patCipv[usAmount - 1].usDownCompVer;
        // The sum is built in 16 bits and wraps past 0xFFFF. The remote side has to add it up the
        // same way.
        tExchg.usMatchCodeSum = this.CalcMatchCodeSum(patCipv, usAmount, 0);  //! not else than UINT16
        return tExchg;
      } // FromHistory


      public UINT16 CalcMatchCodeSum(T_Cipv[ ] atCipv, UINT16 usAmount, UINT16 usMaxCurrVer)
      {
        UINT16 usMatchCodeSum = 0;
        if (atCipv == null)
          return usMatchCodeSum;

        // A limit of 0 means no limit, so every entry is added.
        if (usMaxCurrVer == 0)
          usMaxCurrVer = UINT16.MaxValue;
        for (UINT16 usX = 0; usX < usAmount && usX < atCipv.Length; usX++) {
          T_Cipv tCipv = atCipv[usX];
          // The loop stops at the first entry above the limit, so it relies on the history being
          // in ascending version order.
          if (tCipv.usCurrVer > usMaxCurrVer)
            break;
          usMatchCodeSum += tCipv.usMatchCode;
        }
        return usMatchCodeSum;
      }
    }  // T_Exchg


    public class T_Pair
    {
      public VOID pvLocal;
      public T_Exchg tRemote;

      public T_Pair( VOID pvLocal)
      {
        this.pvLocal  = pvLocal;
        this.tRemote = new T_Exchg();
      }


      /// <summary>same as T_Exchg.Compare, but with the local history data</summary>
      public ERET Compare()
      {
        if (this == null)
          return ERET.LocalNotPlausible;

        if (this.pvLocal == null)
          return ERET.LocalNotPlausible;

        History history = new History();
        T_Cipv[ ] atCipv = history.SplitHistory(this.pvLocal,out UINT16 usLocalAmount);

        if (usLocalAmount == 0 || atCipv == null)
          return ERET.LocalNotPlausible;

        T_Exchg ptRemote = this.tRemote;
        T_Exchg tLocal = new T_Exchg().FromCipv(atCipv[usLocalAmount - 1]);
        // If local is ahead, the sum covers only the entries up to the remote version, so both
        // sides add up the same span. If local is behind, the remote sum is copied so that only
        // the versions decide.
        tLocal.usMatchCodeSum = tLocal.usCurrVer >= ptRemote.usCurrVer
          ? tLocal.CalcMatchCodeSum(atCipv,usLocalAmount,ptRemote.usCurrVer)
          : ptRemote.usMatchCodeSum;

        return tLocal.Compare(ptRemote);
      } // Compare


      /// <summary>Part of the local history from the first block
      /// compatible with the remote down compatible version;
      /// pbInCompSteps counts the incompatible steps up to there</summary>
      public T_Cipv[ ] GetFirstCompatibility(out byte pbInCompSteps)
      {
        T_Cipv[] atCipv;
        T_Cipv[] atRet = null;
        UINT16 usAmount,usX;

        byte bInCompSteps = 0;
        if (this.pvLocal != null) {
          History history = new History();
          atCipv = history.SplitHistory(this.pvLocal,out usAmount);
          if (usAmount != 0 && atCipv != null) {
            UINT16 usCopyBlockStart;  usX = usCopyBlockStart = 0;

            // The scan stops once a block's down-compatible version reaches the remote one. Each
            // higher usDownCompVer starts a new block and replaces atRet.
            for (; usX < usAmount && usCopyBlockStart < this.tRemote.usDownCompVer; usX++) {
              if (atCipv[usX].usDownCompVer > usCopyBlockStart) {  // selecting new block
                if (atRet != null)  // the first selected block is no incompatible step
                  bInCompSteps++;
                System.Array.Copy(atCipv,usX,atRet = new T_Cipv[usAmount - usX],0, usAmount-usX);
                usCopyBlockStart = atRet[0].usDownCompVer;
              }
            }
            // When the whole history was scanned without reaching the remote down-compatible
            // version, one more incompatible step is counted.
            if (usX >= usAmount && this.tRemote.usDownCompVer > usCopyBlockStart)
              bInCompSteps++;
          }
        }
        // If no block was selected, atRet stays null, and an empty or absent history gives 0.
        pbInCompSteps = bInCompSteps;
        return atRet;
      }  // GetFirstCompatibility
    }  // T_Pair


    /// <summary>Date decoded from the match code of a Cipv</summary>
    public class T_Date
    {
      public UINT16 usYear;
      public UINT16 usMonth;
      public UINT16 usDay;

      public T_Date(T_Cipv tCipv,UINT16 usBaseYear)
      {
        // The decimal match code is laid out as DDMMY: the last digit is the year within the
        // decade of usBaseYear. For example, 15062 with base 2020 gives year 2022, month 6, day
        // 15.
        this.usYear  = (UINT16)(tCipv.usMatchCode % 10 + (usBaseYear - usBaseYear % 10));
        this.usMonth = (UINT16)(tCipv.usMatchCode / 10 % 100);
        this.usDay = (UINT16)(tCipv.usMatchCode / (10 * 100) % 100);

        // Days above 40 have 40 taken off, so a day stored as 55 is read as day 15.
        if (this.usDay > 40)
          this.usDay -= 40;
      }
    }
  } // Cipv
} // namespace
