namespace jalridex.mdcs.scanning;
