using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
namespace HbcuJam.Tests {
public class Scratch {
  [Fact] public void Dump() {
    var gm = G.Court();
    foreach (var ai in G.All<TeamAIController>()) ai.enabled = false;
    foreach (var p in G.All<PlayerController>()) if (p.TeamIndex == 2) p.transform.position = new Vector3(-9f, -4f, 0f);
    var me = G.All<PlayerKeyboardInput>().First(k => k.useWASD).GetComponent<PlayerController>();
    var o = $"inb {gm.IsInbounding} me {me.name} active {me.IsActivePlayer} scripted {me.ScriptedMovement} isInb {me.isInbounding}\n";
    me.transform.position = new Vector3(9f, -2.77f, 0f);
    var ball = G.One<BasketballController>();
    ball.PickUp(me); me.GainBall();
    o += $"candunk {me.CanDunk} has {me.HasBall} owner {ball.Owner?.name} jumping {me.IsJumping} charging {me.IsChargingShot}\n";
    G.Run("press Alpha3", "wait 3");
    File.WriteAllText("/tmp/scratch/dump.txt", o + G.Log);
  }
}}
