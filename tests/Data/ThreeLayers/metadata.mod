<?xml version="1.0"?>
<ModMetadata xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
  <ModId>Three layers</ModId>
  <WorkshopId xsi:nil="true" />
  <OwnerId xsi:nil="true" />
  <MaxGameVersion>0.7.2.9224146</MaxGameVersion>
</ModMetadata>