/*
 * Tests the CIPV version check through its public types: a history of entries that hold a current
 * version, a down compatible version and a match code; an exchange record of three 16-bit fields
 * written as 12 hex digits; and a pair of local history and remote record. Most cases run against
 * one fixed three-entry history and expect a verdict, a first compatible part or a count of
 * incompatible steps.
 */
using System;
using CIPV;
using Xunit;

namespace Tests
{
public class CipvTests
{
  // Versions 1 and 2 are down compatible to 1, version 3 to 2; the match codes sum to 0x66.
  private static Cipv.T_History History()
  {
    // Its exchange record would be 000300020066: newest entry 3, down compatible 2, and a match
    // code sum of 0x11 + 0x22 + 0x33 = 0x66.
    return new Cipv.T_History(new Cipv.T_Cipv(1, 1, 0x11), new Cipv.T_Cipv(2, 1, 0x22), new Cipv.T_Cipv(3, 2, 0x33));
  }

  [Theory]
  [InlineData("000300020066", Cipv.eRet.Ok)]                   // equal
  [InlineData("000200010033", Cipv.eRet.Ok)]                   // remote update recommended
  [InlineData("000400020000", Cipv.eRet.Ok)]                   // local update recommended
  [InlineData("000300030066", Cipv.eRet.Ok)]                   // remote limited down compatibility
  [InlineData("000300010066", Cipv.eRet.Ok)]                   // local limited down compatibility
  [InlineData("000000000000", Cipv.eRet.Ok)]                   // remote version unknown
  [InlineData("000100010011", Cipv.eRet.RemoteUpdateRequired)]
  [InlineData("000500040000", Cipv.eRet.LocalUpdateRequired)]
  [InlineData("000300020067", Cipv.eRet.UpdateMandatory)]      // same versions, other match codes
  [InlineData("000200010034", Cipv.eRet.UpdateMandatory)]      // remote behind, other match codes
  public void CipvCheckJudgesAPairOfLocalHistoryAndRemoteRecord(string szRemote, Cipv.eRet eExpected)
  {
    Cipv.T_Pair tPair = new Cipv.T_Pair(History());
    tPair.tRemote.FromHexStr(szRemote);

    // The two mandatory cases keep the version relation of an Ok case and change only the match
    // code sum, for example 0x66 to 0x67.
    Assert.Equal(eExpected, new Cipv().YOURCipvCheck(tPair));
  }

  [Fact]
  public void PairWithoutLocalHistoryIsNotPlausible()
  {
    // A null history and an empty one both count as not plausible on the local side.
    Assert.Equal(Cipv.eRet.LocalNotPlausible, new Cipv.T_Pair(null).Compare());
    Assert.Equal(Cipv.eRet.LocalNotPlausible, new Cipv.T_Pair(new Cipv.T_History()).Compare());
  }

  [Fact]
  public void ExchangeRecordCarriesNewestEntryAndWrappedMatchCodeSum()
  {
    // The sum 0xFFFF + 2 wraps in 16 bits to 0x0001, while the current and down compatible
    // versions, 2 and 1, come from the newest entry.
    Cipv.T_Exchg tExchg = new Cipv.T_Exchg().FromHistory(new Cipv.T_History(new Cipv.T_Cipv(1, 1, 0xFFFF), new Cipv.T_Cipv(2, 1, 2)));
    Assert.Equal("000200010001", tExchg.ToHexStr());

    Cipv.T_Exchg tRead = new Cipv.T_Exchg().FromHexStr("00A2000BFFFE");
    Assert.Equal(new ushort[] { 0xA2, 0x0B, 0xFFFE }, new[] { tRead.usCurrVer, tRead.usDownCompVer, tRead.usMatchCodeSum });
    // An 11-digit string is expected to leave all three fields zero rather than keep the values
    // read before, and a non-hex digit throws FormatException.
    Assert.Equal("000000000000", tRead.FromHexStr("00A2000BFFF").ToHexStr());
    Assert.Throws<FormatException>(() => new Cipv.T_Exchg().FromHexStr("00020001zzzz"));
  }

  [Theory]
  [InlineData(2, 3, 4, 1, Cipv.eRet.LocalNotPlausible)]
  [InlineData(4, 1, 2, 3, Cipv.eRet.RemoteNotPlausible)]
  [InlineData(5, 3, 3, 1, Cipv.eRet.RemoteUpdateRecommended)]
  [InlineData(3, 1, 5, 3, Cipv.eRet.LocalUpdateRecommended)]
  public void ExchangeCompareTellsWhichSideIsNotPlausibleOrRecommendedAnUpdate(ushort usLocalCurr, ushort usLocalDown,
    ushort usRemoteCurr, ushort usRemoteDown, Cipv.eRet eExpected)
  {
    // The match codes are equal on both sides, so only the versions decide; for example, local 5/3
    // against remote 3/1 expects RemoteUpdateRecommended.
    Cipv.T_Exchg tLocal = new Cipv.T_Exchg().FromCipv(new Cipv.T_Cipv(usLocalCurr, usLocalDown, 7));
    Cipv.T_Exchg tRemote = new Cipv.T_Exchg().FromCipv(new Cipv.T_Cipv(usRemoteCurr, usRemoteDown, 7));

    Assert.Equal(eExpected, tLocal.Compare(tRemote));
  }

  [Fact]
  public void HistoryQueriesTakeEveryKindOfHistory()
  {
    Cipv.T_Cipv[] atCipv = { new Cipv.T_Cipv(1, 1, 5), new Cipv.T_Cipv(2, 1, 6), new Cipv.T_Cipv(3, 2, 7), new Cipv.T_Cipv(4, 2, 8) };
    Cipv.T_History tHistory = new Cipv.T_History(atCipv);
    Cipv.T_HistoryV1 tHistoryV1 = new Cipv.T_HistoryV1(atCipv);

    // The four forms are a history, a version-one history, the bare array and the history's own
    // array, and each must give the same answers.
    foreach (object pvHist in new object[] { tHistory, tHistoryV1, atCipv, tHistory.atCipv }) {
      Assert.Same(atCipv[3], tHistory.GetCurrCipv(pvHist));
      Assert.Equal(new[] { atCipv[2], atCipv[3] }, tHistoryV1.GetFirstDownCompCipvOfCurrCipv(pvHist));
    }

    // An empty history yields an entry of three zeros as its current entry and null as its first
    // down compatible block.
    Cipv.T_History tEmpty = new Cipv.T_History();
    Cipv.T_Cipv tNone = tEmpty.GetCurrCipv(tEmpty);
    Assert.Equal(new ushort[3], new[] { tNone.usCurrVer, tNone.usDownCompVer, tNone.usMatchCode });
    Assert.Null(tEmpty.GetFirstDownCompCipvOfCurrCipv(tEmpty));
  }

  [Theory]
  [InlineData(1, 0, 0)]  // the whole history is compatible
  [InlineData(2, 2, 1)]  // from the block down compatible to 2
  [InlineData(3, 2, 2)]  // never reached: the newest block and one more step
  public void FirstCompatibilityStartsAtTheBlockThatReachesTheRemote(ushort usRemoteDown, int iFirst, byte bExpectedSteps)
  {
    Cipv.T_History tHistory = History();
    Cipv.T_Pair tPair = new Cipv.T_Pair(tHistory);
    tPair.tRemote.FromCipv(new Cipv.T_Cipv(3, usRemoteDown, 0));

    Cipv.T_Cipv[] atPart = tPair.GetFirstCompatibility(out byte bInCompSteps);

    // The expected part runs from iFirst up to, but not including, the newest entry: the version 1
    // and 2 entries for remote down version 1, and an empty array for 2 and 3.
    Assert.Equal(tHistory.atCipv[iFirst..^1], atPart);
    Assert.Equal(bExpectedSteps, bInCompSteps);
  }

  [Fact]
  public void FirstCompatibilityCountsNoStepForAnUnknownRemoteAndOneForAHistoryWithoutBlocks()
  {
    Cipv.T_Pair tPair = new Cipv.T_Pair(History());  // remote down compatible version still 0
    Assert.Null(tPair.GetFirstCompatibility(out byte bInCompSteps));
    Assert.Equal(0, bInCompSteps);

    tPair = new Cipv.T_Pair(new Cipv.T_History(new Cipv.T_Cipv(1, 0, 0x11)));
    tPair.tRemote.FromHexStr("000300020011");
    Assert.Null(tPair.GetFirstCompatibility(out bInCompSteps));
    Assert.Equal(1, bInCompSteps);
  }

  [Theory]
  [InlineData(15062, 2022, 6, 15)]
  [InlineData(55129, 2029, 12, 15)]  // a day over 40 has 40 taken off
  public void DateIsDecodedFromTheMatchCode(ushort usMatchCode, int iYear, int iMonth, int iDay)
  {
    Cipv.T_Date tDate = new Cipv.T_Date(new Cipv.T_Cipv(1, 1, usMatchCode), 2024);

    Assert.Equal(new[] { iYear, iMonth, iDay }, new int[] { tDate.usYear, tDate.usMonth, tDate.usDay });
  }
}
}
