// The start: makes one vessel of the parts named on the command line, from their configs under
// GameData/TrekDrive, and does the game's part for it on the commands read from standard input.
using System;
using System.Globalization;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Host host;
try
{
    host = new Host(args);
}
catch (ArgumentException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2);
    try
    {
        switch (words[0])
        {
            case "":
                break;
            case "throttle":
                host.vessel.ctrlState.mainThrottle = Math.Clamp(float.Parse(words[1]), 0f, 1f);
                break;
            case "run":
                host.Run(int.Parse(words[1]));
                break;
            case "situation":
                host.vessel.situation = Enum.Parse<Vessel.Situations>(words[1], true);
                break;
            case "stage":
                host.Stage();
                break;
            case "reload":
                host.Reload();
                break;
            case "show":
                host.Show();
                break;
            default:
                if (!host.Use(line.Trim()))
                {
                    Console.WriteLine("No button, toggle or action is named " + line.Trim());
                }
                break;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("Can't read " + line.Trim() + ": " + e.Message);
    }
}
return 0;
