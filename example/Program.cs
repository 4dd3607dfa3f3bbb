using System;
using System.Globalization;
using System.Reflection;

// Plays the host: one command a line from standard input, a status line after each.
//   UIButton_PlayGame, UI_SaveSettingsMusic 2, ...  a public method of MainGame, as a button calls it
//   wait SECONDS                                    runs the player loop
//   drag DX DY SECONDS                              one touch moving DX, DY pixels a frame
Player player = new Player(new Scene());
Console.WriteLine(player.Status());
string line;
while ((line = Console.ReadLine()) != null)
{
	string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	float[] numbers = Array.ConvertAll(words, word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number : 0f);
	MethodInfo button = words.Length > 0 ? typeof(MainGame).GetMethod(words[0]) : null;
	if (words.Length == 2 && words[0] == "wait")
	{
		player.Wait(numbers[1]);
	}
	else if (words.Length == 4 && words[0] == "drag")
	{
		player.Drag(numbers[1], numbers[2], numbers[3]);
	}
	else if (button != null && button.GetParameters().Length == words.Length - 1)
	{
		// A button press is handled within a frame, which then runs.
		button.Invoke(player.scene.game, words.Length == 2 ? new object[] { (int)numbers[1] } : null);
		player.Wait(Player.Step);
	}
	else
	{
		Console.WriteLine("unknown command: " + line);
		continue;
	}
	Console.WriteLine(player.Status());
}
