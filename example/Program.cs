// The start: builds the race scene, then plays it from commands on standard input, one a line, doing the
// keyboard's part and printing what the players would see.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

const string Usage = "commands: N [key ...] (hold the keys for N frames), bump C (car C's camera), bone X Y Z R, gizmos";
// These arrow names are the only accepted keys longer than one character. They reach HeldInput
// exactly as typed.
string[] arrows = { "upArrow", "downArrow", "leftArrow", "rightArrow" };

RaceScene scene = new RaceScene();
EngineLoop.Load();
Console.WriteLine("Race loaded; player 0 (blue) drives with W/A/S/D or the arrows, player 1 (red) with I/J/K/L. " + Usage);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    // Single characters are lowercased, so W and w hold the same key. Longer names keep their
    // case, so an arrow must be typed exactly as listed.
    string[] keys = words.Skip(1).Select(key => key.Length == 1 ? key.ToLowerInvariant() : key).ToArray();
    // This is null when every key is one ASCII letter or digit or an arrow name. Only a frame
    // count reports it.
    string unknown = keys.FirstOrDefault(key => !(key.Length == 1 && char.IsAsciiLetterOrDigit(key[0])) && !arrows.Contains(key));

    // A negative or non-numeric first word falls through to the other commands. Zero frames is
    // allowed and only prints the state.
    bool isFrames = int.TryParse(words[0], out int frames) && frames >= 0;
    if (isFrames && unknown != null)
    {
        Console.WriteLine($"no key '{unknown}': keys are letters, digits and {string.Join(", ", arrows)}");
    }
    else if (isFrames)
    {
        // The keys stay held for every frame of the run and are released afterwards, so held input
        // never carries over into the next command.
        HeldInput.Keys.UnionWith(keys);
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Step();
        }
        HeldInput.Keys.Clear();
        PrintState();
    }
    else if (words[0] == "bump" && words.Length == 2 && (words[1] == "0" || words[1] == "1"))
    {
        scene.Operators[int.Parse(words[1])].BumpCamera();
        PrintState();
    }
    else if (words[0] == "bone" && words.Length == 5 && TryNumbers(words, out float[] n))
    {
        Vector3 particle = new Vector3(n[0], n[1], n[2]);
        // Prepare is run before each Collide to bring the collider up to date. n[3] is the
        // particle's radius.
        scene.RoadPlane.Prepare();
        bool collided = scene.RoadPlane.Collide(ref particle, n[3]);
        Console.WriteLine($"bone particle now at {particle}, collided {collided}");
    }
    else if (words[0] == "gizmos" && words.Length == 1)
    {
        // The list is cleared first so that only this pass is printed. The road counts as
        // selected, so its scripts also get OnDrawGizmosSelected.
        Gizmos.Drawn.Clear();
        EngineLoop.DrawGizmos(scene.Road);
        Gizmos.Drawn.ForEach(drawn => Console.WriteLine("gizmo: " + drawn));
    }
    else
    {
        Console.WriteLine(Usage);
    }
}

// Each word after the first is parsed with the invariant culture, so the decimal mark is always a
// point. On the first failure it returns false, with the numbers only partly filled.
static bool TryNumbers(string[] words, out float[] numbers)
{
    numbers = new float[words.Length - 1];
    for (int i = 1; i < words.Length; i++)
    {
        if (!float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i - 1])) return false;
    }
    return true;
}

// Angles from 0..360 shown as -180..180.
static float Signed(float degrees) => degrees > 180f ? degrees - 360f : degrees;

void PrintState()
{
    Console.WriteLine($"t={Time.time:F2}s viewers score={scene.Viewers.Score:F3} (0 blue, 1 red)");
    for (int i = 0; i < 2; i++)
    {
        AutoScrollCarController car = scene.Cars[i];
        CarCameraController camera = scene.Operators[i];
        // The views column shows whichever particle effect is playing, with up checked first, or
        // "-" when neither is.
        string views = scene.ViewsUp[i].isPlaying ? "up" : scene.ViewsDown[i].isPlaying ? "down" : "-";
        Console.WriteLine($"  car {i}: pos {car.transform.position} speed {car.GetCurrentSpeed():F1} pitch {car.GetComponent<AudioSource>().pitch:F2}"
            + $" squash y {scene.Models[i].localScale.y:F2} bank {Signed(scene.Models[i].eulerAngles.z):F1}"
            + $" ground fx {(scene.GroundParticles[i].emission.enabled && scene.GroundTrails[i].emitting ? "on" : "off")} views {views}");
        Console.WriteLine($"    camera yaw {Signed(camera.transform.eulerAngles.y):F1} fov {camera.cam.fieldOfView:F1} seen {camera.TargetSeen}"
            + $" distance {camera.DistanceToTarget:F2} shaking {camera.IsShaking} stream {scene.Streams[i].streamQuality:F2}"
            + $" | head yaw {Signed(scene.Heads[i].transform.eulerAngles.y):F1}");
    }
}
