using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the scene that the start builds, with the start's commands, and reads the screen it
/// prints. Seed 1 (restart) deals, among others, reserve piles 3S 9H AD 8D 8C 4H JH, column 3
/// QH KD 4D, column 5 9C QC KC 5S 3C and column 7 ending 5H, on the base 3H.
/// </summary>
public class Play
{
    protected const int COLUMN_Y = 400;
    protected const int FOUNDATION_Y = 630;
    protected static readonly string[] RANKS = { "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };
    protected readonly StringWriter output = new StringWriter();
    protected readonly Host host;

    public Play()
    {
        Console.SetOut(output);
        host = Host.BuildScene();
        Engine.Frame();
    }

    // Pointer x over column or foundation n, counted from 1.
    protected static int X(int n) => 280 + 90 * n;

    protected string Run(params string[] commands)
    {
        foreach (string command in commands) Assert.True(host.Command(command), command);
        return host.Show();
    }

    protected string Drag(string card, int x, int y) => Run("press " + card, $"move {x} {y}", "release");

    protected static string Pile(string screen, string head) => screen.Split('\n').Single(l => l.StartsWith(head + ":")).Substring(head.Length + 1).Trim();

    // The screen from the first foundation on: the cards alone.
    protected static string Table(string screen) => screen.Substring(screen.IndexOf("foundation 1:"));

    protected Card Card(string name) => UnityEngine.Object.FindObjectsOfType<Card>().First(c => c.nominal_img.sprite.name + c.suit_img.sprite.name == name);

    protected T Field<T>(string name) => (T)typeof(GameManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.game);

    /// <summary>
    /// Lays the dealt cards out anew through GameManager's own lists: four foundations (the first
    /// card of the first is the base), seven reserve piles and seven columns, bottom card first;
    /// the cards not named go to the stock.
    /// </summary>
    protected void Lay(string[] foundations, string[] reserves, string[] columns)
    {
        List<Card> stock = Field<List<Card>>("tmp_deck");
        stock.Clear();
        stock.AddRange(UnityEngine.Object.FindObjectsOfType<Card>());
        void Place(List<Card> pile, string names, int column, bool removed, bool reserved)
        {
            pile.Clear();
            foreach (string name in names.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                Card c = Card(name);
                stock.Remove(c);
                c.column = column;
                c.row = pile.Count + (removed ? 1 : 0);
                c.removed = removed;
                c.reserved = reserved;
                c.decked = false;
                c.ShowCard(true);
                pile.Add(c);
            }
        }
        for (int i = 0; i < 4; i++) Place(Field<List<Card>>("rm_deck" + (i + 1)), foundations[i], i, true, false);
        for (int i = 0; i < 7; i++) Place(Field<List<Card>[]>("reserved_deck")[i], reserves[i], i, false, true);
        for (int i = 0; i < 7; i++) Place(Field<List<List<Card>>>("columns")[i], columns[i], i, false, false);
        foreach (Card c in stock)
        {
            c.decked = true;
            c.removed = c.reserved = false;
            c.ShowCard(false);
        }
        typeof(GameManager).GetField("base_card", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(host.game, Card(foundations[0].Split(' ')[0]));
        foreach (string method in new[] { "ResortCards", "AwailableSteps" }) typeof(GameManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host.game, null);
    }

    protected static readonly string[] NO_RESERVES = { "", "", "", "", "", "", "" };
}
