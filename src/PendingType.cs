global using PendingType = PendingRequest;
