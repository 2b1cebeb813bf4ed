// Stand-in for the phone: starts the app on the platform stand-in, prints its screen, and reads one
// command a line from standard input (see README), until quit or until the app closes itself.
using System;
using ZipaTenant;
using ZipaTenant.Phone;

PhonePlatform.Start();
App app = new App();
PhonePlatform.Show(app);
app.SendStart();
Screen screen = new Screen(app);
Console.Write(screen.Render());
string line;
while (!PhonePlatform.Closed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length == 0)
    {
        continue;
    }
    Console.WriteLine("> " + line);
    string error = screen.Do(line);
    if (error != null)
    {
        Console.WriteLine(error);
    }
    else if (!PhonePlatform.Closed)
    {
        Console.Write(screen.Render());
    }
}
if (PhonePlatform.Closed)
{
    Console.WriteLine("The app closed itself.");
}
