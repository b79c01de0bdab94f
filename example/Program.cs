// The host's part: what BepInEx and Unity do to start the plugin. The loader is pointed at a folder
// (config and log go below it), the Chainloader loads the plugin from this program's folder, and the
// engine runs some frames. The log then shows the config bound and the patches applied.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

string root = Path.Combine(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "dranotia-example"), "BepInEx");
Paths.SetPaths(root, AppContext.BaseDirectory);
Application.persistentDataPath = root;
File.Delete(Path.Combine(root, "LogOutput.log"));

Chainloader.Start();
Host.Steps(10);

string config = Path.Combine(Paths.ConfigPath, "galreren.qol.cfg");
System.Console.WriteLine($"Config file: {config} ({File.ReadAllLines(config).Length} lines)");
System.Console.WriteLine($"Log file: {Path.Combine(root, "LogOutput.log")}");
