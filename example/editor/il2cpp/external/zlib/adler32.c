editor/il2cpp/external/zlib/adler32.c
