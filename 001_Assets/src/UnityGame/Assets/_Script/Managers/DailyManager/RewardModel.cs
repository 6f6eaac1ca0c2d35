/*
 * Claimable reward chained to the one before it. A claim is stamped with the current millisecond
 * time, and a reward opens only after its predecessor was claimed on an earlier day. A claimTime
 * of 0 means unclaimed.
 */
using System;

public interface IRewardModel
{
    public bool IsClaimed();
    public bool IsClaimable();
    public void SetPreviousReward(IRewardModel previousReward);
    public long GetClaimTime();
    public bool TryClaim();
    public void OnClaimed();
}
[Serializable]
public class RewardModel<T>: IRewardModel
{
    public T data;
    public string info;
    public IRewardModel previousReward;
    public long claimTime;

    public bool IsClaimed()
    {
        return claimTime > 0;
    }

    public bool IsClaimable()
    {
        //尚未領取 並且有前一天領取項目
        if(claimTime == 0 && previousReward!=null)
        {
            //前面都沒領不可領
            if (!previousReward.IsClaimed())
            {
                return false;
            }
            long previousClaimTime = previousReward.GetClaimTime();
            // Both stamps are cut to whole 86,400,000 ms days before subtracting. A claim at 23:00
            // checked at 01:00 the next day already counts as one day, while 23 hours within one
            // day count as zero.
            var daysPassedAfterPreviousReward = NtpEx.NowStampMS/86400000-previousClaimTime/86400000;
            return daysPassedAfterPreviousReward > 0;
        }
        //尚未領取 且前面沒有領取項目
        return claimTime==0;
    }

    public bool TryClaim()
    {
        if (IsClaimable())
        {
            // The stamp is set before OnClaimed, so overrides already see the reward as claimed.
            claimTime = NtpEx.NowStampMS;
            OnClaimed();
            return true;
        }

        return false;
    }

    public virtual void OnClaimed()
    {
        
    }

    public long GetClaimTime()
    {
        return claimTime;
    }

    public void SetPreviousReward(IRewardModel otherReward)
    {
        previousReward = otherReward;
    }
}
