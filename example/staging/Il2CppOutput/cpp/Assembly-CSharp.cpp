staging/Il2CppOutput/cpp/Assembly-CSharp.cpp
