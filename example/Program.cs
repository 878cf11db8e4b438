// The start: the plug-in in the stand-in game. Each line of standard input is typed into the game
// console (e.g. "devcommands", then "talent_list"); the plug-in's log and the console's output go to
// standard output.
using Example;

GameHost.Start();
string line;
while ((line = System.Console.ReadLine()) != null)
    GameHost.Type(line);
