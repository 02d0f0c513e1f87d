global using BingoStatus = BingoCellStatus;
