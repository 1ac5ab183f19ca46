#!/usr/bin/env bash
# Stand-in for what Windows with Skype installed holds in its registry, written to Mono's own
# registry: the HKCU Run key with Skype's own "Skype" value, and HKCR skype\shell\open\command, both
# beginning with the quoted path of the Skype stand-in (the first argument, else the program's).
skype=$(realpath "${1:-$(dirname "$0")/../src/bin/Debug/net48/Skype}")
csharp -e 'Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").SetValue("Skype", "\"'"$skype"'\" /minimized");
Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@"skype\shell\open\command").SetValue("", "\"'"$skype"'\" \"/uri:%1\"");'
