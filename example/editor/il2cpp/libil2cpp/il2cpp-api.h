editor/il2cpp/libil2cpp/il2cpp-api.h
