using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
    [Fact]
    public void BattleStartsFromStage()
    {
        var battle = Play.Battle();
        Assert.Equal(6, battle.allOutposts.Count());
        Assert.Equal(6, battle.allParties.Count());
        var t = battle.timeRemain;
        Engine.Run(1f);
        Assert.True(battle.timeRemain < t);
    }

    [Fact]
    public void Explore()
    {
        var battle = Play.Battle();
        var sw = System.Diagnostics.Stopwatch.StartNew();
        Engine.log = System.Console.WriteLine;
        for (int s = 0; s < 3; s++) {
            foreach (var p in battle.AllParties(1)) System.Console.WriteLine(p.name + ": " + string.Join(",", p.GetComponents<MonoBehaviour>().Select(c => c.GetType().Name)) + " | " + string.Join(",", p.charRoot[0].GetComponents<MonoBehaviour>().Select(c => c.GetType().Name)) + " exiting=" + p.isExiting + " move=" + (p.moveState ? p.moveState.destination.ToString() : "-"));
            Play.Until(() => false, 5f, realTime: true);
            System.Console.WriteLine($"t={BattleTime.time:0} hp0={battle.GetTeamHP(0)} hp1={battle.GetTeamHP(1)} " + string.Join(" ", battle.allParties.Select(p => $"{p.teamID}{p.partyID}:{p.currentHP}{(p.isInBase?"B":"")}@{p.position.x:0},{p.position.z:0}")) + " " + string.Join(",", battle.allOutposts.Select(o => o.currentHP)));
        }
        System.Console.WriteLine("elapsed " + sw.Elapsed);
    }
}
