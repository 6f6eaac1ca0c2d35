// Server item kinds that ClientExtension.typeTids maps to server tids; their keys come from enumdatatable.bytes.

public enum EResearchType
{
}

public enum EServerTeamId
{
}

public enum ETeamSelectMode
{
}

/// 商店货架类型（UIMarketPanel.FStockItem.stockType）
public enum EStockType
{
}
