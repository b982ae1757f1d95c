using UnityEngine;
using Xunit;

public class SmokeTests : TestBase
{
    [Fact]
    public void CharacterMovesToDestination()
    {
        CharacterControl cc = null;
        Host.Build(() => { new GameObject("GameManager").AddComponent<GameManager>(); cc = GameBuilder.Character("Walker", Vector3.zero, true); });
        Host.RunFor(0.5f);
        cc.MoveTo(new Vector3(3, 0, 0));
        Assert.True(Host.RunUntil(() => Vector3.Distance(cc.transform.position, new Vector3(3, 0, 0)) < 0.6f, 10f));
    }
}
