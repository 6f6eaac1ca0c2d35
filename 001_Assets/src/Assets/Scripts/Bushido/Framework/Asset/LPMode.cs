/// LPAsset 的加载方式（配置工具写入）
public enum LPMode
{
}
