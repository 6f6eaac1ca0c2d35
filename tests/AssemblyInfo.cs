using System.Collections.Generic;
using System.Linq;
using Xunit.Abstractions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCollectionOrderer("GameLast", "Tests")]

/// <summary>The booted game's collection runs after the tests that build small worlds of their own (they reset the engine).</summary>
public class GameLast : Xunit.ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName == "Game");
}
