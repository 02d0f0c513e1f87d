global using LabyrinthState = GameState;
