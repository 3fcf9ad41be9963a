// The host's part: the scene that a Unity scene file would hold, and typed commands in place of
// the engine's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Builds the cat (Umbrella plus Animator) and a MainCamera-tagged camera carrying mousePos, then
// reads standard input line by line until it ends. Each line is split on spaces and matched as a
// word list. Turns and wall knocks call the umbrella at once, enter and exit hand trigger
// colliders to Engine, mouse sets the pointer, and step advances Engine's loop and prints the
// umbrella's readings.
GameObject cat = new GameObject();
Umbrella umbrella = cat.AddComponent<Umbrella>();
umbrella.CatAnimator = cat.AddComponent<Animator>();
GameObject camera = new GameObject { tag = "MainCamera" };
camera.transform.position = new Vector3(0, 0, -10);
camera.AddComponent<Camera>();
camera.AddComponent<mousePos>();

Dictionary<string, Collider2D> triggers = new Dictionary<string, Collider2D>();
Vector3 speed = new Vector3(0, 0, 0);
string line;
while ((line = Console.ReadLine()) != null)
{
    switch (line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
        case ["left"]:
            umbrella.rotateleft();
            break;
        case ["right"]:
            umbrella.rotateright();
            break;
        // Leaving any earlier trigger with this tag first keeps one collider per tag; otherwise
        // the old one would stay in the cat's trigger list and the cat would keep getting
        // OnTriggerStay2D for it every step.
        case ["enter", string tag]:
            Exit(tag);
            Collider2D trigger = new GameObject { tag = tag }.AddComponent<Collider2D>();
            triggers[tag] = trigger;
            Engine.Enter(cat, trigger);
            break;
        case ["exit", string tag]:
            Exit(tag);
            break;
        // If either number fails to parse, the guard is false and the line falls to default, so
        // "wall 1 a" prints unknown command.
        case ["wall", string x, string y] when Number(x, out float wallX) && Number(y, out float wallY):
            umbrella.smallBounce(new Vector3(wallX, wallY, 0));
            break;
        case ["mouse", string x, string y] when Number(x, out float mouseX) && Number(y, out float mouseY):
            Input.mousePosition = new Vector3(mouseX, mouseY, 0);
            break;
        case ["step"]:
            Step(1);
            break;
        // A count of zero or less takes no step but still prints, with speed left from the last
        // step run.
        case ["step", string n] when int.TryParse(n, out int count):
            Step(count);
            break;
        default:
            Console.WriteLine("unknown command: " + line);
            break;
    }
}

void Exit(string tag)
{
    if (triggers.Remove(tag, out Collider2D trigger)) Engine.Exit(cat, trigger);
}

bool Number(string text, out float value)
{
    // Invariant culture makes "0.5" parse alike under every system locale.
    return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}

// A mover asks getSpeed() once a step.
void Step(int count)
{
    for (int i = 0; i < count; i++)
    {
        Engine.Step();
        speed = umbrella.getSpeed();
    }
    Console.WriteLine(FormattableString.Invariant($"t={Engine.time} state={umbrella.getState()} z={umbrella.transform.eulerAngles.z} speed={speed} floating={umbrella.floatingSpeed} CatStateF={umbrella.CatAnimator.GetFloat("CatStateF")}"));
}
