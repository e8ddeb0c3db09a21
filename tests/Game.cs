using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A game started through the host, with its own save folder.</summary>
    public sealed class Game : IDisposable
    {
        public readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "linkpix-tests-" + Guid.NewGuid().ToString("N"));

        public Game()
        {
            Host.Program.Start(m_dataPath);
        }

        public void Restart() => Host.Program.Start(m_dataPath);

        /// <summary>Runs the host's commands and gives the screen after them.</summary>
        public string Run(params string[] lines)
        {
            foreach (var line in lines) Host.Program.Execute(line);
            return Host.Program.Screen();
        }

        /// <summary>From the menu: theme button, then puzzle entry.</summary>
        public string OpenPuzzle(int theme, int puzzle) => Run($"ThemeButtonView#{theme}.OnPressed", "wait 0.3", $"ThemeView.OnPuzzlePressed {puzzle}", "wait 0.3");

        /// <summary>A drag over the cells, released on the last.</summary>
        public string Draw(params int[] cells)
        {
            return Run(cells.Select((c, i) => $"CellView#{c}." + (i == 0 ? "OnPointerDown" : "OnPointerEnter"))
                .Append($"CellView#{cells[cells.Length - 1]}.OnPointerUp").ToArray());
        }

        public T Find<T>() where T : Component => Engine.roots.Select(r => r.GetComponentInChildren<T>()).First(c => c != null);

        public string Save(string file) => File.ReadAllText(Path.Combine(m_dataPath, file));

        /// <summary>Writes a save file, then starts the game again to read it.</summary>
        public void Preset(string file, string json)
        {
            Directory.CreateDirectory(m_dataPath);
            File.WriteAllText(Path.Combine(m_dataPath, file), json);
            Restart();
        }

        public static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        public void Dispose()
        {
            if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
        }
    }
}
