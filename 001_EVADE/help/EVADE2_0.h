#define helpid17 17
#define helpid35 35
