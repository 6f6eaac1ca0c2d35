/*
 * Declares one private field per agent type from the CoreKit.Agent namespace, so that each type is
 * referenced from code. Unity's Preserve attribute keeps this class through code stripping.
 * Because nothing assigns or reads the fields, they always stay null and the class has no
 * behavior.
 */
using CoreKit.Agent;

// 此类只用于Link.xml表达相关类型
[UnityEngine.Scripting.Preserve]
public class AgentLinker
{
    /// <summary>
    /// Each field is named exactly after its type. A new agent type needs its own field here to be
    /// referenced the same way.
    /// </summary>
    private UnityIAPAgent UnityIAPAgent;
    private TradPlusAndroidAdAgent TradPlusAndroidAdAgent;
    private AndroidAccountAgent AndroidAccountAgent;
    private AndroidAdAgent AndroidAdAgent;
    private AndroidPayAgent AndroidPayAgent;
    private AndroidSpecialAgent AndroidSpecialAgent;
    /// <summary>
    /// Referencing a base type does not reference the types derived from it, so each concrete agent
    /// below also gets its own field.
    /// </summary>
    private BaseAccountAgent BaseAccountAgent;
    private BaseAdAgent BaseAdAgent;
    private BaseNativeAgent BaseNativeAgent;
    private BasePayAgent BasePayAgent;
    private BaseSpecialAgent BaseSpecialAgent;
    private EmptyAccountAgent EmptyAccountAgent;
    private EmptyAdAgent EmptyAdAgent;
    private EmptyPayAgent EmptyPayAgent;
    private EmptySpecialAgent EmptySpecialAgent;
    private BaiDuPayAgent BaiDuPayAgent;
    private BiliBiliPayAgent BiliBiliPayAgent;
    private ByteDancePayAgent ByteDancePayAgent;
    private Game4399AdAgent Game4399AdAgent;
    private Game4399PayAgent Game4399PayAgent;
    private Game4399SpecialAgent Game4399SpecialAgent;
    private Game7723PayAgent Game7723PayAgent;
    private GlobalAggregationAgent GlobalAggregationAgent;
    private GooglePlayPayAgent GooglePlayPayAgent;
    private GooglePlaySpecialAgent GooglePlaySpecialAgent;
    private HuaWeiPayAgent HuaWeiPayAgent;
    private KuaiShouPayAgent KuaiShouPayAgent;
    private PayerMaxPayAgent PayerMaxPayAgent;
    private PingXXPayAgent PingXXPayAgent;
    private ShangYouAccountAgent ShangYouAccountAgent;
    private ShangYouAdAgent ShangYouAdAgent;
    private ShangYouPayAgent ShangYouPayAgent;
    private TapTapSpecialAgent TapTapSpecialAgent;
    private UCPayAgent UCPayAgent;
    private VvAgent VvAgent;
    private iOSSpecialAgent iOSSpecialAgent;
    
    /// <summary>
    /// The full namespace resolves to the same type as the short form under the using directive
    /// above.
    /// </summary>
    private CoreKit.Agent.TradPlusGooglePlayAdAgent TradPlusGooglePlayAdAgent;
}
