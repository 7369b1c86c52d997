// One slot type: most callers write SlotData, RerollManager writes Shipyard.SlotData; this alias makes both the class
// nested in Shipyard.
global using SlotData = Shipyard.SlotData;
