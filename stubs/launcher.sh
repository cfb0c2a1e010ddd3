#!/bin/sh
# Stand-in for the game's launcher, which is another program and not rebuilt here.
# Put it beside DTALauncherUpdater.exe as Launcher.exe_u; the updater installs it as
# DTA_Launcher.exe and starts it.
echo "Launcher stand-in started with arguments: $*"
