/*
 * Defines the success and error payloads for a purchase check and a lazily created singleton that
 * forwards each check to a function supplied from outside.
 */
using System;
using BraroNia.Services.Core;
using BraroNia.Services.Core.Libs;
using BraroNia.Services.Types;
using UnityEngine.Scripting;

public class CanPurchaseError
{
    public int StatusCode;
    public string RawMessage;
    public string LocalizationMessage;
}

public class CanPurchaseResult
{
    public int StatusCode;
    public double RemainingAmount;
}

public class CheckCanPurchase : Result<CanPurchaseResult,CanPurchaseError>
{
}


public class RealNameStateManager    
{
    static Lazy<RealNameStateManager> _realNameConfigManager =
        new Lazy<RealNameStateManager>(() => new RealNameStateManager());
    Func<double, IObservable<IResult<CanPurchaseResult,CanPurchaseError>>> _canPurchaseFunc;
    public static RealNameStateManager Instance => _realNameConfigManager.Value;
    private RealNameStateManager()
    {
        
    }

    /// <summary>
    /// SetCanPurchaseFunc must be called before CanPurchase, because CanPurchase invokes the stored
    /// function with the price as given.
    /// </summary>
    public void SetCanPurchaseFunc(Func<double, IObservable<IResult<CanPurchaseResult,CanPurchaseError>>> canPurchaseFunc)
    {
        _canPurchaseFunc = canPurchaseFunc;
    }

    public IObservable<IResult<CanPurchaseResult,CanPurchaseError>> CanPurchase(double price)
    {
        return _canPurchaseFunc(price);
    }
}
