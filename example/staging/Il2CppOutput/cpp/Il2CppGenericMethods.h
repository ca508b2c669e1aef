staging/Il2CppOutput/cpp/Il2CppGenericMethods.h
