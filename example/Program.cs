using System;
using System.Collections.Concurrent;
using System.Threading;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

// The engine's part: reads the page's settings, starts the web services' stand-in, loads scene 0 and runs its frames in real time.
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "-url": Application.absoluteURL = args[++i]; break;
        case "-screen":
            var size = args[++i].Split('x');
            Screen.width = int.Parse(size[0]);
            Screen.height = int.Parse(size[1]);
            break;
        case "-dummy": Scene.dummy = true; break;
    }
}
Scene.StartServices();

var lines = new ConcurrentQueue<string>();
new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim()); }) { IsBackground = true }.Start();

Engine.Load(Scene.Build);
PlayerController opponent = null;
do
{
    while (lines.TryDequeue(out var line))
    {
        switch (line)
        {
            case "space": Input.Press(KeyCode.Space); break;
            case "click": Input.PressMouseButton(0); break;
            case "join": opponent = Scene.Join(); break;
            case "leave": if (opponent != null) NetworkServer.Destroy(opponent.gameObject); break;
            default:
                foreach (var button in UnityEngine.Object.FindObjectsOfType<Button>())
                    if (button.name == line) button.onClick.Invoke();
                break;
        }
    }
    Thread.Sleep(1000 / 60);
} while (Engine.Frame(1 / 60f));
