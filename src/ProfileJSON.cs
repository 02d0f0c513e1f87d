global using ProfileJSON = Profile;
