using System.Collections.Generic;
using System.Linq;
using Xunit.Abstractions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCollectionOrderer("GameLast", "Tests")]

/// <summary>
/// The booted game's collections ("Game ...") run after the tests that build small worlds of their own (they reset the
/// engine), one after another in the order of their names.
/// </summary>
public class GameLast : Xunit.ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName.StartsWith("Game"))
            .ThenBy(c => c.DisplayName == "Game" ? "Game 9" : c.DisplayName.StartsWith("Game") ? c.DisplayName : "", System.StringComparer.Ordinal);
}
