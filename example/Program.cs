using System;

// The host's part: loads scene 0 on the engine stand-in, then reads one command a line and prints
// a short status after each.
Player.Begin();
Console.WriteLine(Player.Status());
string line;
while ((line = Console.ReadLine()) != null && Player.Run(line))
    Console.WriteLine(Player.Status());
