/*
 * Holds one row of the enum configuration table, read field by field from a Luban byte buffer. The
 * constructor's read order fixes the binary layout, so fields can only be added or reordered
 * together with the exported data. The fields e, nameTranslation and infoTranslation are not read
 * from the buffer; EnumDataTable.Refresh assigns e after loading.
 */
using Luban;


namespace Cfg
{
public sealed class EnumBean :  Luban.BeanBase 
{
    /// <summary>
    /// Each read consumes the next value in the buffer, so this sequence must mirror the exported
    /// column order exactly.
    /// </summary>
    public EnumBean(ByteBuf _buf) 
    {
        type = _buf.ReadString();
        name = _buf.ReadString();
        tid = _buf.ReadInt();
        key = _buf.ReadInt();
        max = _buf.ReadInt();
        initial = _buf.ReadInt();
        version = _buf.ReadInt();
        cron = _buf.ReadString();
        time = _buf.ReadString();
        nameTerm = _buf.ReadString();
        infoTerm = _buf.ReadString();
        refName = _buf.ReadString();
        refPath = _buf.ReadString();
    }

    public static EnumBean DeserializeEnumBean(ByteBuf _buf)
    {
        return new Cfg.EnumBean(_buf);
    }

    /// <summary>
    /// Starts null; EnumDataTable.Refresh sets it to the enum value whose integer equals key within
    /// the type mapped to tid, and rows left null are dropped from the table's list.
    /// </summary>
    public System.Enum e;

    public string nameTranslation;

    public string infoTranslation;


    /// <summary>
    /// 兑换循环类型
    /// </summary>
    public readonly string type;

    /// <summary>
    /// 枚举项
    /// </summary>
    public readonly string name;

    /// <summary>
    /// 枚举Id
    /// </summary>
    public readonly int tid;

    /// <summary>
    /// 枚举Key
    /// </summary>
    public readonly int key;

    /// <summary>
    /// 上限
    /// </summary>
    public readonly int max;

    /// <summary>
    /// 初始值
    /// </summary>
    public readonly int initial;

    /// <summary>
    /// 版本
    /// </summary>
    public readonly int version;

    /// <summary>
    /// cron 表达式
    /// </summary>
    public readonly string cron;

    /// <summary>
    /// 转换后为 HH:mm ,0时区，可以为空
    /// </summary>
    public readonly string time;

    /// <summary>
    /// 名称翻译
    /// </summary>
    public readonly string nameTerm;

    /// <summary>
    /// 描述翻译
    /// </summary>
    public readonly string infoTerm;

    /// <summary>
    /// 名称
    /// </summary>
    public readonly string refName;

    /// <summary>
    /// 图标路径
    /// </summary>
    public readonly string refPath;
   
    public int GetUniqueId() => ServerItemExtension.GetUniqueId(tid, key);
   

    public const int __ID__ = -2006640527;

    public override int GetTypeId() => __ID__;

    /// <summary>
    /// Empty because no field of this row refers to another table.
    /// </summary>
    public  void ResolveRef(Tables tables)
    {
    }

    /// <summary>
    /// Joins every buffered field as name:value pairs for logging; the fields assigned at runtime
    /// are not included.
    /// </summary>
    public override string ToString()
    {
        return "{ "
        + "type:" + type + ","
        + "name:" + name + ","
        + "tid:" + tid + ","
        + "key:" + key + ","
        + "max:" + max + ","
        + "initial:" + initial + ","
        + "version:" + version + ","
        + "cron:" + cron + ","
        + "time:" + time + ","
        + "nameTerm:" + nameTerm + ","
        + "infoTerm:" + infoTerm + ","
        + "refName:" + refName + ","
        + "refPath:" + refPath + ","
        + "}";
    }
}
}
