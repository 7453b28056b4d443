/*
 * Writes an int, a float, a string, a player, a list and a dictionary of players into one stream,
 * rewinds, and reads them back in push order, naming the same type at each step. It then
 * deep-copies the read list. CPlayer supplies its own byte layout through IOctData.
 */
using System;
using System.Collections.Generic;
using RENVOTIX;

var os = new COctStream();
var player = new CPlayer { Name = "ann", Score = 10 };
var team = new List<CPlayer> { player, new CPlayer { Name = "bob", Score = 7 } };
var byName = new Dictionary<string, CPlayer> { ["ann"] = player };
os.Push(42).Push(1.5f).Push("héllo").Push(ref player).Push(ref team).Push(ref byName);

os.PopIndex = 0;
os.Pop(out int number).Pop(out float ratio).Pop(out string text);
var readPlayer = os.PopNew<CPlayer>();
var readTeam = os.PopNew<List<CPlayer>>();
var readByName = os.PopNew<Dictionary<string, CPlayer>>();
// CloneCollection makes a new CPlayer for each element, so the shared check prints False.
var copy = (List<CPlayer>)COctCloneHelper.CloneCollection(readTeam);

Console.WriteLine($"{number} {ratio} {text} {readPlayer}");
Console.WriteLine($"team: {string.Join(", ", readTeam)}; by name: {readByName["ann"]}");
Console.WriteLine($"copy: {string.Join(", ", copy)}; shared: {ReferenceEquals(copy[0], readTeam[0])}");

/// <summary>
/// MarshalTo and UnmarshalFrom must handle Name and then Score in the same order, or the bytes are
/// read into the wrong fields.
/// </summary>
public class CPlayer : IOctData
{
    public string Name;
    public int Score;

    public void MarshalTo(COctStream os) { os.Push(Name).Push(Score); }
    public void UnmarshalFrom(COctStream os) { os.Pop(out Name).Pop(out Score); }
    public void Clear() { Name = null; Score = 0; }
    public void CloneTo(IOctData oDestination) { var o = (CPlayer)oDestination; o.Name = Name; o.Score = Score; }
    public IOctData NewInstance() { return new CPlayer(); }
    public object Clone() { var o = new CPlayer(); CloneTo(o); return o; }
    public override string ToString() { return $"{Name}={Score}"; }
}
