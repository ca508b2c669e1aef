player/Source/WindowsPlayer/WindowsPlayer/Main.cpp
