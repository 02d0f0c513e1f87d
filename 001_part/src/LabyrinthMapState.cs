global using LabyrinthMapState = GameState;
