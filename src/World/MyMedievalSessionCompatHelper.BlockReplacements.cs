/*
 * Fills two lookup tables held by this class with fixed pairs of definition ids, where each key is
 * the id to be matched and each value is the id to use in its place. InitBlockReplacements first
 * empties m_blockReplacement and refills it with single-block pairs keyed by one MyDefinitionId,
 * whose key and target share the same object-builder type and differ only in subtype. It then
 * writes m_multiBlockReplacement entries keyed by a MyMultiblockDefIdCompat built from a
 * multiblock definition id plus a part block id, and their targets carry the MyObjectBuilder_Block
 * type instead. Nothing here reads either table, so the method must have run before any lookup
 * relies on these pairs.
 */
using Medieval.ObjectBuilders.Blocks;
using Sandbox.Game.World;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;

namespace Medieval.World
{
	public partial class MyMedievalSessionCompatHelper : MySessionCompatHelper
	{
		/// <summary>
		/// Takes no input and returns nothing; its whole effect is what m_blockReplacement and
		/// m_multiBlockReplacement hold afterwards. Every target is a literal, so checking what a
		/// lookup yields means finding the matching key here. For example, a key built from
		/// MyObjectBuilder_CubeBlock and subtype StoneCube yields MyObjectBuilder_CubeBlock with
		/// subtype CubeStone. Entries are written through the indexer rather than an add call, so
		/// if a key appeared twice the later line would set the value.
		/// </summary>
		private void InitBlockReplacements()
		{
			// Emptying first leaves the single-block table holding exactly the pairs written below
			// once the method ends, whatever it held before. The multiblock table gets no such
			// call here, so any of its entries that are not rewritten below stay in it, and
			// rerunning the method only reassigns the same multiblock keys to the same targets.
			this.m_blockReplacement.Clear();
			// Key and target both use MyObjectBuilder_CubeBlock here and in every single-block
			// entry except the MyObjectBuilder_CogWheelsBlock group further down, so only the
			// subtype string changes. A MyDefinitionId is made of its type and its subtype, so a
			// key with the same subtype under another builder type is a different id and does not
			// hit this entry.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneCube")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CubeStone");
			// The rounded corner keys map onto subtypes that begin with CornerStoneRound. The Full
			// and LargeFull keys fall back to the plain and Large corner targets, and the inner
			// corner targets add a suffix for what the corner has in it.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundedFull")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CornerStoneRound");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneRoundLargeFull")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CornerStoneRoundLarge");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundIn")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CornerStoneRoundInner");
			// In this block of entries, a key whose name ends in DoorLeft or DoorRight gets a
			// WithEntrance target, while a key written as RoundWall...Door gets a WithDoor target.
			// Each side is kept: Left keys give Left targets and Right keys give Right targets, as
			// when HouseStoneRoundInDoorRight resolves to CornerStoneRoundInnerWithEntranceRight.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundInDoorLeft")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CornerStoneRoundInnerWithEntranceLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoundWallInLeftDoor")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CornerStoneRoundInnerWithDoorLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundInDoorRight")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CornerStoneRoundInnerWithEntranceRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoundWallInRightDoor")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CornerStoneRoundInnerWithDoorRight");
			// This arch key goes to a cube target with an entrance, not to one of the ArchStone
			// subtypes; the ArchStone targets are reached from the StoneCeiling keys that follow.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneArchFull")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CubeStoneWithEntrance");
			// The StoneCeiling keys map onto the ArchStone family in order: Straight gives the
			// plain ArchStone, OuterCorner gives ArchStoneCorner, and the two InnerCorner variants
			// give ArchStoneCornerInner and ArchStoneCornerInnerSharp.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneCeilingStraight")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ArchStone");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneCeilingOuterCorner")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ArchStoneCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneCeilingInnerCornerWall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ArchStoneCornerInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneCeilingInnerCornerSharp")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ArchStoneCornerInnerSharp");
			// The slope keys map onto subtypes that begin with SlopeStone. The target keeps the
			// shape word from the key, such as Diagonal or Ceiling, so StoneBlockSlopeDiagonal
			// gives SlopeStoneDiagonal.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSlope")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStone");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBlockSlopeDiagonal")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStoneDiagonal");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SmallSlopeCeiling")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStoneCeiling");
			// These three keys carry a MultiBlock suffix, and their targets are the same three
			// SlopeStoneWith... ids that the multiblock table below gives for the
			// StoneSlopeBattlement definitions paired with the SlopeStone part. Both tables
			// therefore agree on the result whether a block is matched by its own subtype or by
			// its multiblock definition and part.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSlopeBattlementRightMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStoneWithBattlementRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSlopeBattlementLeftMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStoneWithBattlementLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSlopeBattlementBothMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStoneWithBattlements");
			// The SlopeLongLarge keys all map onto the RampStone family. The multiblock table
			// below has matching entries: the SlopeLongLarge definitions paired with the
			// SlopeLongLargeLeft part, and the vertical one paired with
			// SlopeLongLargeLeftVertical, give these same targets. For example,
			// SlopeLongLargeMultiBlock here and the pair of SlopeLongLarge with SlopeLongLargeLeft
			// there both resolve to RampStone.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RampStone");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeBattlementLeftMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RampStoneWithBattlementLeft");
			// The battlement side is carried over unchanged in this block of entries: a key naming
			// Left gives a WithBattlementLeft target, a key naming Right gives
			// WithBattlementRight, and Both gives the plural WithBattlements target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeBattlementRIghtMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RampStoneWithBattlementRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeBattlementBothMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RampStoneWithBattlements");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeVerticalMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RampStoneVertical");
			// The slope corner keys map onto subtypes that begin with SlopeStoneCorner. The
			// Straight key gives the Diagonal target rather than a target named Straight.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSlopeCorner")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStoneCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSlopeCornerRound")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStoneCornerRound");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBlockSlopeCornerStraight")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStoneCornerDiagonal");
			// The stair keys map onto subtypes that begin with StairsStone.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneStairsSimple")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStone");
			// For the spiral stairs, the key without a Mir suffix gives a Right target and the Mir
			// key gives the matching Left target. The Sharp keys give the plain spiral targets,
			// while the non-Sharp keys give the SpiralRound targets.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSpiralStaircase")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStoneSpiralRoundRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSpiralStaircaseMir")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStoneSpiralRoundLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSpiralStaircaseSharp")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStoneSpiralRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneSpiralStaircaseSharpMir")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStoneSpiralLeft");
			// The stair corner keys map by shape word: CornerIn gives CornerInner, CornerStraight
			// gives CornerDiagonal, and CornerRound keeps Round in the target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneStairsCorner")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStoneCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneStairsCornerIn")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStoneCornerInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneStairsCornerStraight")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStoneCornerDiagonal");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneStairsCornerRound")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsStoneCornerRound");
			// The pillar keys map by cross-section: the Round key keeps Round in its target, and
			// the Square key gives the plain PillarStone target with no shape word.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePillarRound")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PillarStoneRound");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePillarSquare")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PillarStone");
			// The claim block keeps its base name and gains Stone in the target subtype.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ClaimBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ClaimBlockStone");
			// The half stone wall keys map onto subtypes that begin with WallStone. Each fitting
			// named in the key, such as window, arrow slit or door, becomes a WithWindow,
			// WithArrowSlit or WithEntrance suffix on the target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseHalfStoneWall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStone");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseHalfStoneWindow")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneWithWindow");
			// This key names a wooden shutter part, but its target is the stone wall that includes
			// shutters, so one target id stands for the wall and its fitting together. The wooden
			// gate key a few entries down works the same way and gives WallStoneWithDoor.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenRoundShutters")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneWithShutters");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseHalfStoneWallArrowSlit")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneWithArrowSlit");
			// The two Center keys with the MultiBlock suffix map onto Centered targets. The
			// multiblock table below gives the same targets for the StoneWallWindowCenter and
			// StoneWallArrowSlitCenter definitions paired with their _2 parts.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallWindowCenterMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneWithWindowCentered");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallArrowSlitCenterMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneWithArrowSlitCentered");
			// This key names a door, but its target has an entrance, not a door; the WithDoor
			// target comes from the wooden gate key that follows. The same split between Entrance
			// and Door targets runs through the rounded wall entries below.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseHalfStoneDoor")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneWithEntrance");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SmallWoodenGateW")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneWithDoor");
			// This key gives a target with Large in its name even though its key does not contain
			// Large. The multiblock table below pairs the StoneWallDoorCenter definition with its
			// StoneWallDoorCenter1 part and gives the same target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallDoorCenterMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneLargeWithEntranceCentered");
			// The full arch wall gives a wall target with an arch. The half arch walls give
			// ArchStoneSmall targets: the key without Mir gives Left and the Mir key gives Right.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneArchFullWall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneWithArch");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneArchHalfWall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ArchStoneSmallLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneArchHalfWallMir")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ArchStoneSmallRight");
			// For the triangle walls, the key with the MultiBlock suffix gives the Left slope, the
			// Mir key gives the Right slope, and the Odd key gives the Top slope. Only the first
			// of the three carries the MultiBlock suffix, so each key must be matched exactly as
			// written here.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseHalfStoneTriangleMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneSlopeLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseHalfStoneTriangleMir")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneSlopeRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseHalfStoneTriangleOdd")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneSlopeTop");
			// For the battlement roof triangles, the key without Mir gives WithBattlementRight and
			// the Mir key gives WithBattlementLeft. The multiblock entries for the
			// BattlementRoofTriangle and BattlementRoofTriangleMir definitions below give the same
			// two targets, so both tables agree on which side each one resolves to.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementRoofTriangleMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneSlopeWithBattlementRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementRoofTriangleMirMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneSlopeWithBattlementLeft");
			// The rounded wall keys map onto subtypes that begin with WallStoneRound, with Large
			// added when the key names a large round wall.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundedWall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRound");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLarge");
			// Among the rounded wall doorways, keys that name a door or a door offset give
			// WithEntrance targets, and keys that name a wooden gate give WithDoor targets. The
			// side is carried over: an offset door to the left gives EntranceLeft and the Right
			// variant gives EntranceRight. The plain HouseStoneRoundedDoor key gives the Centered
			// target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundedDoorOfset")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundWithEntranceLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoundLeftWoodGateW")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundWithDoorLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundedDoorOfsetRight")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundWithEntranceRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoundRightWoodGateW")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundWithDoorRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundedDoor")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundWithEntranceCentered");
			// In the large round wall keys, Right in the key gives Left in the target and Left
			// gives Right. For example, StoneWallRoundLargeDoorRightMultiBlock resolves to
			// WallStoneRoundLargeWithEntranceLeft. The multiblock entries below for the
			// StoneWallRoundLargeDoor... definitions give the same sides, so the swap is the same
			// in both tables.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorRightMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithEntranceLeft");
			// The word Round after Large in a key marks a gate variant, and such keys give
			// WithDoor targets. Keys without that word give WithEntrance targets, for example
			// RoundDoorOffsetRight gives WithDoorLeftOffset while DoorOffsetRight gives
			// WithEntranceLeftOffset.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorRightOffsetMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithDoorLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorOffsetRightMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithEntranceLeftOffset");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeRoundDoorOffsetRightMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithDoorLeftOffset");
			// The Left keys mirror the Right keys above, with the sides reversed in the target:
			// DoorLeft gives EntranceRight and RoundDoorLeft gives EntranceRightOffset. The
			// targets for the two offset Left keys follow the patterns shown in the names rather
			// than the ones used for the Right keys, so each pair has to be read on its own line.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorLeftMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithEntranceRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorOffsetLeftMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithDoorRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeRoundDoorLeftMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithEntranceRightOffset");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeRoundDoorOffsetLeftMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithDoorRightOffset");
			// A key naming Both gives a plural target with no side suffix: Entrances or Doors,
			// with Offset added when the key has an offset.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorBothMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithEntrances");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeRoundDoorBothMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithDoors");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorOffsetBothMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithEntrancesOffset");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeRoundDoorOffsetBothMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithDoorsOffset");
			// The small rounded wall keys give a target whose suffix names what the wall has in
			// it. The wooden shutters key between them gives the rounded wall with shutters, the
			// same way the flat wooden shutters key above gives the straight wall with shutters.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundedWindow")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundWithWindow");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenRoundRoundShutters")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundWithShutters");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseStoneRoundedArrowSlit")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundWithArrowSlit");
			// The large round wall window, shutter and arrow slit keys also give the opposite side
			// in the target: a WindowRight key gives WindowLeft and an ArrowSlitLeft key gives
			// ArrowslitRight. The targets here write Arrowslit with a lowercase s, unlike the
			// WallStoneWithArrowSlit targets above, and a target must be written exactly as given.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeWindowRightMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithWindowLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeWindowRightWithShuttersMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithShuttersLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeArrowSlitRightMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithArrowslitLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeWindowLeftMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithWindowRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeWindowLeftWithShuttersMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithShuttersRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeArrowSlitLeftMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithArrowslitRight");
			// The Both keys give plural targets with no side suffix, with Windows, Shutters or
			// Arrowslits as the suffix. The multiblock entries for the matching ...Both
			// definitions below give these same ids.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeWindowBothMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithWindows");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeWindowBothWithShuttersMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithShutters");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeArrowSlitBothMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallStoneRoundLargeWithArrowslits");
			// The battlement keys map onto the BattlementStone family by shape: SideDiagonal gives
			// Diagonal, RoundSmall gives Round, and the large round key with the _1 suffix gives
			// RoundLarge. The multiblock table below also holds a BattlementStoneRoundLarge entry
			// whose definition, part and target all use that same subtype.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementSideDiagonal")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementStoneDiagonal");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementRoundSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementStoneRound");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementRoundLargeSide_1")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementStoneRoundLarge");
			// The machicolation keys give MachicolationStone targets. CornerIn gives the plain
			// Corner target and CornerOut gives CornerInner, and the multiblock entries for the
			// MachicolationCornerIn and MachicolationCornerOut definitions below give the same two
			// results.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "MachicolationStraightMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "MachicolationStone");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Machicolation_CornerInMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "MachicolationStoneCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Machicolation_CornerOutMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "MachicolationStoneCornerInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Machicolation_RoundMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "MachicolationStoneRound");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Machicolation_RoundLargeMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "MachicolationStoneRoundLarge");
			// The advanced battlement and platform keys map onto the LedgeStone family. Keys
			// naming a Bottom or a platform give a ledge target without a battlement, and keys
			// with the MultiBlock suffix, or naming WithPlatform, give the WithBattlement target.
			// For example, StoneBattlementAdvancedStraightBottom gives LedgeStone, and the
			// MultiBlock variant gives LedgeStoneWithBattlement.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementAdvancedStraightBottom")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStone");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementAdvancedStraightMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneWithBattlement");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementAdvancedCornerBottom")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementAdvancedCornerOutMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneCornerWithBattlement");
			// The InvCorner platform gives the inner ledge corner. Its battlement counterpart is
			// the CornerIn key that follows, so CornerIn gives the inner ledge corner here, while
			// the machicolation CornerIn key above gives the plain corner.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePlatformInvCorner")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneCornerInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementAdvancedCornerInMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneCornerInnerWithBattlement");
			// The diagonal and round ledges follow the same split between plain ledge and
			// WithBattlement. The multiblock entries below give the diagonal, round and large
			// round ledge targets again from their definitions and parts.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePlatformDiagonalMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneDiagonal");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementCenterDiagonalWithPlatform")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneDiagonalWithBattlement");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePlatformRoundAdvanced")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneRound");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementRoundMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneRoundWithBattlement");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePlatformRoundLargeMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneRoundLarge");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementRoundLargeAdvancedWithPlatform")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneRoundLargeWithBattlement");
			// The palisade keys map by their top: a plain key gives the plain target, a Top key
			// gives a Spiked target, and a TopBattlement key gives a WithBattlementSpiked target.
			// For example, PalisadeStraightTopBattlement resolves to PalisadeWithBattlementSpiked.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeStraight")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Palisade");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeStraightTop")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSpiked");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeStraightTopBattlement")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeWithBattlementSpiked");
			// Key and target here are the same id, so a lookup for this key succeeds and returns
			// the value it was given.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeDiagonal")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeDiagonal");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeDiagonalTop")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeDiagonalSpiked");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeDiagonalTopBattlement")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeDiagonalWithBattlementSpiked");
			// The large round palisade keys end in a lowercase Multiblock, unlike the MultiBlock
			// spelling used by stone keys, and a key must be written exactly as given to match.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeLargeRoundMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeRoundLarge");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeLargeRoundTopMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeRoundLargeSpiked");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeLargeRoundTopBattlementMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeRoundLargeWithBattlementSpiked");
			// For the sloped palisades, a key without Mir gives a Left target and a Mir key gives
			// a Right target, with Spiked or WithBattlementSpiked added for the Top and
			// TopBattlement keys. The multiblock entries for the PalisadeSlope...Top definitions
			// below give the same four targets.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeTopMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeSpikedLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeTopBattlementMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeWithBattlementSpikedLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeMirTopMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeSpikedRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeMirTopBattlementMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeWithBattlementSpikedRight");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlope")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeMir")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeRight");
			// These keys contain spaces, and a subtype is a plain string, so the spaces are part
			// of the key. The half timber keys give the WallClay family, with the fitting named in
			// the key becoming the With... suffix on the target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "House Half Timber Wall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallClay");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "House Half Timber Window")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallClayWithWindow");
			// The flat wooden shutter and flat door keys give clay wall targets that include the
			// fitting. A door key gives WithEntrance, while a key naming a wooden door gives
			// WithDoor.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenFlatShutters")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallClayWithShutters");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "House Half Timber Door")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallClayWithEntrance");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenFlatDoorW")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallClayWithDoor");
			// The half timber triangle key gives the plain clay slope, and the Odd triangle key
			// gives the top slope.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "House Half Timber Triangle")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallClaySlope");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseTimberTriangleOdd")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WallClaySlopeTop");
			// The walkway keys map onto subtypes that begin with WalkwayWood. Angle gives the
			// inner corner and AngleInv gives the plain corner, so the Inv key is the one without
			// Inner in its target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWay")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkwayWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayAngle")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkwayWoodCornerInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayAngleInv")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkwayWoodCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayDiagonal")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkwayWoodDiagonal");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayDiagonalAngle")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkwayWoodDiagonalCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayLargeRoundMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkwayWoodRoundLarge");
			// The walkway stairs keys give StairsWoodSmall targets: the key without Mir gives Left
			// and the Mir key gives Right. The multiblock entries below for the WalkWayStairs and
			// WalkWayStairsMir definitions give the same pair.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayStairsMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsWoodSmallLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayStairsMirMultiblock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsWoodSmallRight");
			// The timber floor keys give FloorWood targets by shape. The wooden ceiling door key
			// gives the floor that has a door in it, and the large round floor key with the
			// _MultiBlock suffix gives the large round floor.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseTimberFloor")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FloorWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseTimberFloorRound")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FloorWoodRound");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "HouseTimberFloorRoundIn")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FloorWoodRoundInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenCeilingDoor")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FloorWoodWithDoor");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenFloorRoundLarge_MultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FloorWoodRoundLarge");
			// The straight railing gives the plain RailingWood target. The stair railings give
			// RailingWoodSloped targets: the key without Mir gives Left and the Mir key gives
			// Right.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodRailingStraight")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RailingWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenRailingStairsMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RailingWoodSlopedLeft");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenRailingStairsMirMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RailingWoodSlopedRight");
			// The wooden stair multiblock key gives the plain StairsWood target. The multiblock
			// entry below that pairs the WoodenStairs definition with its WoodenStairsBottom part
			// also gives StairsWood.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StickFence")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FenceStick");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenStairsMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StairsWood");
			// The two wooden support keys give the SupportWood family: the empty tower key gives
			// the plain support and the Wood90 key gives the sloped one.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BlankTowerEmpty")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SupportWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Wood90Support")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SupportWoodSlope");
			// Each gate key gives a target that names both the wooden gate and the structure it
			// sits in: the palisade gate gets a wooden roof, and the wooden gate and drawbridge
			// get a stone arch. The portcullis multiblock key gives the portcullis with stone
			// pillars, and the multiblock entry below for the WoodenPortcullisMultiBlock
			// definition with its _6 part gives the same id.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeGate")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "GateWoodWithRoofWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenGate")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "GateWoodWithArchStone");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenDrawbridge")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "DrawbridgeWoodWithArchStone");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenPortcullisMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PortcullisWoodWithPillarsStone");
			// The tile roof keys split into two families. The Sliced..._Main keys and the round
			// corner and large round keys give RoofTile targets, and the Odd keys give RooftopTile
			// targets.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofTileSlope_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTile");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofTileCornerSharpIn_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileCornerInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofTileCornerSharp_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileCornerRoundMain")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileRoundCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileLargeRound_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileRoundLarge");
			// Among the Odd keys, the key that names a top gives the plain RooftopTile, Cut gives
			// End, and End gives Pyramid. The word End therefore moves: it is the target of Cut,
			// not of the key named End.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileOddTopWithTop")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopTile");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileOddCut")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopTileEnd");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileOddEnd")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopTilePyramid");
			// Turn, T and Cross keep their word in the target. The same word mapping repeats for
			// the wood and thatch roofs below.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileOddTurn")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopTileTurn");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileOddT")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopTileT");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileOddCross")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopTileCross");
			// The tall round corner key with the MultiBlock suffix gives RoofTileRoundTall. The
			// multiblock entry below that pairs the RoofTileCornerRoundTall definition with its _1
			// part gives the same target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileCornerRoundTallMultiBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileRoundTall");
			// The wooden roof keys follow the tile pattern with Wood in place of Tile. The
			// Sliced..._Main keys still contain the word Tile, so the material comes from the Wood
			// inside the key, such as SlicedRoofTileSlopeWood_Main giving RoofWood.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofTileSlopeWood_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofTileCornerSharpInWood_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodCornerInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofTileCornerSharpWood_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodCornerRound")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodRoundCorner");
			// The wooden Odd keys repeat the tile mapping: the key that names a top gives the
			// plain RooftopWood, Cut gives End, End gives Pyramid, and Turn, T and Cross keep
			// their word.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileOddTopWoodWithTop")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodOddCut")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopWoodEnd");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodOddEnd")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopWoodPyramid");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodOddTurn")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopWoodTurn");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodOddT")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopWoodT");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofWoodOddCross")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopWoodCross");
			// The thatch keys follow the same pattern. The Sliced keys use Hay and give RoofThatch
			// targets, and the Odd keys give RooftopThatch targets.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofHaySlope_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatch");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofHayCornerSharpIn_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchCornerInner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlicedRoofHayCornerSharp_Main")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchCorner");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchCornerRound")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchRoundCorner");
			// The plain Odd thatch key uses Hay, while the other thatch Odd keys use Thatch. The
			// targets still follow the same word mapping from Cut to End and from End to Pyramid.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileOddHay")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopThatch");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchOddCut")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopThatchEnd");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchOddEnd")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopThatchPyramid");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchOddTurn")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopThatchTurn");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchOddT")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopThatchT");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofThatchOddCross")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RooftopThatchCross");
			// Both timber diagonal keys drop the 1 and the repeated number, keeping only the last
			// number in the target: TimberDiagonal1_5_5 becomes TimberDiagonal5.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "TimberDiagonal1_10_10")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "TimberDiagonal10");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "TimberDiagonal1_5_5")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "TimberDiagonal5");
			// The rope and wheel keys drop the Small suffix and are renamed to fit the target
			// naming. The lockable drum gives the lockable rope drum, and the turning cross gives
			// CrankWheel.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RopeDrumAloneSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RopeDrum");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LockableDrumSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RopeDrumLockable");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "TurnCrossSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CrankWheel");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WheelMediumSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WheelWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RopeEndingSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RopeEnd");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RopeReleaseSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RopeRelease");
			// From here to the stockpile entry, both key and target use
			// MyObjectBuilder_CogWheelsBlock. A lookup must therefore be made with that builder
			// type, since the same subtype under MyObjectBuilder_CubeBlock is a different id and
			// finds nothing here.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "RopePowerSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "TorsionSpring");
			// The catch block keys keep their Extended or Closed suffix. The LockGearBox2 keys
			// give the CatchBlockLockable targets and keep the same suffix, for example
			// LockGearBox2Closed gives CatchBlockLockableClosed.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlockSmall2")] = new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlock");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlockSmall2Extended")] = new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlockExtended");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlockSmall2Closed")] = new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlockClosed");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "LockGearBox2")] = new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlockLockable");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "LockGearBox2Extended")] = new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlockLockableExtended");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "LockGearBox2Closed")] = new MyDefinitionId(typeof(MyObjectBuilder_CogWheelsBlock), "CatchBlockLockableClosed");
			// From here on the type is MyObjectBuilder_CubeBlock again. The storage and furniture
			// keys mostly swap word order so the kind of object comes first, such as WoodChest
			// giving ChestWood.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StockpileIronSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StockpileOreSmall");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodBarrel")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BarrelWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodChest")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ChestWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodChestLarge")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ChestWoodLarge");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodChair")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ChairWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SimpleTable")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "TableWoodSmall");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenDiningTable")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "TableWoodLarge");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenShelf")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ShelfWood");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodBed")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BedWood");
			// The workstation keys are renamed by what they are: the wood table gives
			// TableCrafting, the research table gives DeskResearch, and the banner workstation
			// gives Loom.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodTable")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "TableCrafting");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ResearchTable")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "DeskResearch");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BannerWorkstation")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Loom");
			// The key and the target differ only in the case of one letter, F against f.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BonFire")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Bonfire");
			// The furnace gains Clay in its target, the smithing station gives Smithy, and the
			// fire bucket gives Brazier.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Furnace")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FurnaceClay");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SmithingStation")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Smithy");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FireBucket")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Brazier");
			// The catapult projectile keys map by size: the key without a suffix gives
			// ProjectileLarge and the M key gives ProjectileSmall.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CatapultProjectile")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ProjectileLarge");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CatapultProjectileM")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ProjectileSmall");
			// The flag keys map by colour: Blue keys give FlagPersonal targets and Red keys give
			// FlagHouse targets, with the size kept. The 10x10 key with no colour gives the
			// Personal target.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Flag10x10")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagPersonal10x10");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagBlue2x4")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagPersonal2x4");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagBlue3x9")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagPersonal3x9");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagBlue4x10")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagPersonal4x10");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagRed10x10")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagHouse10x10");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagRed2x4")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagHouse2x4");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagRed3x9")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagHouse3x9");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagRed4x10")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "FlagHouse4x10");
			// For the signposts, the Offset key gives Left, the OffsetMir key gives Right, and the
			// Centered key gives the Centered target. The size word moves after Arrow in the
			// target, as in SignpostArrow3x1Left.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SignPost3x1ArrowOffset")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SignpostArrow3x1Left");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SignPost3x1ArrowOffsetMir")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SignpostArrow3x1Right");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SignpostArrowCentered3x1")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SignpostArrow3x1Centered");
			// The statue and decoration keys swap word order so the object kind comes first, such
			// as KingStatueBlock giving StatueKing and DeerPelt giving PeltDeer.
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "KingStatueBlock")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StatueKing");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "ImpaledSkull")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SkullImpaled");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CarvedPumpkin")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PumpkinCarved");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "DeerPelt")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PeltDeer");
			this.m_blockReplacement[new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "DeerPlaque")] = new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PlaqueDeer");
			// Multiblock keys pair a MyObjectBuilder_MultiBlockDefinition id with the
			// MyObjectBuilder_CubeBlock id of one part, and every target uses
			// MyObjectBuilder_Block rather than the part's type. The definition part of the key is
			// what tells entries apart: the StoneBattlementAdvancedRound_1 part gives
			// LedgeStoneRound under StonePlatformRound, but gives LedgeStoneRoundWithBattlement
			// under StoneBattlementRound a couple of entries down.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StonePlatformRound"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementAdvancedRound_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneRound");
			// The part in this key is the _6 piece of the portcullis. Its target is the same
			// subtype that the single-block entry for WoodenPortcullisMultiBlock gives, but with
			// the Block type instead of CubeBlock.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "WoodenPortcullisMultiBlock"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenPortcullis_6"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "PortcullisWoodWithPillarsStone");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneBattlementRound"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneBattlementAdvancedRound_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneRoundWithBattlement");
			// The four SlopeLongLarge definitions all use the same SlopeLongLargeLeft part, so
			// only the definition id picks the ramp: SlopeLongLarge gives RampStone, and the
			// Battlement definitions give the WithBattlement targets for the side they name.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "SlopeLongLarge"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeLeft"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RampStone");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "SlopeLongLargeBattlementRight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeLeft"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RampStoneWithBattlementRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "SlopeLongLargeBattlementLeft"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeLeft"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RampStoneWithBattlementLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "SlopeLongLargeBattlementBoth"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeLeft"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RampStoneWithBattlements");
			// The centred wall definitions are paired with a numbered part, _2 for the window wall
			// and 1 for the door wall, and give the same Centered targets as their single-block
			// MultiBlock keys.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallWindowCenter"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallWindowCenter2"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneWithWindowCentered");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallDoorCenter"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallDoorCenter1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneLargeWithEntranceCentered");
			// The two battlement roof triangle definitions are paired with their own _2 parts.
			// Without Mir the result is WithBattlementRight, and with Mir it is
			// WithBattlementLeft, the same as in the single-block table.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "BattlementRoofTriangle"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementRoofTriangle_2"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneSlopeWithBattlementRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "BattlementRoofTriangleMir"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementRoofTriangleMir_2"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneSlopeWithBattlementLeft");
			// Each of these definitions is paired with one named part: the _1 piece for the tall
			// round roof, and the Vertical left piece for the vertical ramp.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "RoofTileCornerRoundTall"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileCornerRoundTall_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RoofTileRoundTall");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "SlopeLongLargeVertical"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeLongLargeLeftVertical"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RampStoneVertical");
			// The railing stairs definitions are paired with their Bottom parts. Here the
			// definition without Mir gives RailingWoodSlopedRight and the Mir one gives
			// SlopedLeft, which is the opposite of the single-block railing keys, so each table's
			// result comes from its own entry.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "WoodenRailingStairs"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenRailingStairsBottom"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RailingWoodSlopedRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "WoodenRailingStairsMir"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenRailingStairsBottomMir"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RailingWoodSlopedLeft");
			// The wooden stairs and large round floor definitions give the same targets as their
			// single-block MultiBlock keys, with the Block type.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "WoodenStairs"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenStairsBottom"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "StairsWood");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "WoodenFloorRoundLarge"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenFloorRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "FloorWoodRoundLarge");
			// The three StoneSlopeBattlement definitions share the SlopeStone part, and that part
			// subtype is the same as the target of the single-block StoneSlope key. The definition
			// alone picks Right, Left or both battlements.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneSlopeBattlementRight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStone"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "SlopeStoneWithBattlementRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneSlopeBattlementLeft"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStone"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "SlopeStoneWithBattlementLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneSlopeBattlementBoth"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "SlopeStone"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "SlopeStoneWithBattlements");
			// In these three entries the target subtype is the same as the part subtype, so only
			// the builder type changes. For example, the pair of BattlementSlope with
			// BattlementSlopeBottom resolves to MyObjectBuilder_Block with subtype
			// BattlementSlopeBottom.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "BattlementSlope"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementSlopeBottom"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "BattlementSlopeBottom");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "BattlementSlopeMir"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementSlopeBottomMir"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "BattlementSlopeBottomMir");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "BattlementSideDiagonal"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementStoneDiagonal"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "BattlementStoneDiagonal");
			// Both diagonal definitions share the StonePlatformDiagonal part. The platform
			// definition gives the plain diagonal ledge, and the battlement definition gives the
			// one with a battlement.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "PlatformDiagonalCenter"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePlatformDiagonal"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneDiagonal");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "BattlementDiagonalCenterWithPlatform"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePlatformDiagonal"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneDiagonalWithBattlement");
			// In these two entries the definition, part and target all use the same subtype, so
			// the result differs from the part only in its builder type.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "CornerStoneRoundLarge"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "CornerStoneRoundLarge"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "CornerStoneRoundLarge");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLarge_1"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLarge");
			// The large round wall door definitions are paired with several parts:
			// StoneWallRoundLargeDoor, the StoneWallRoundLarge_1 wall piece, the wooden gate
			// pieces, and the offset door and gate pieces. Because StoneWallRoundLarge_1 appears
			// in several keys, only the definition tells, for example, a DoorLeft wall from a
			// RoundDoorLeft wall.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeDoorRight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoor"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithEntranceLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeRoundDoorRight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LargeRoundLeftWoodGate"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithDoorLeft");
			// The StoneWallRoundLarge_1 part appears under several definitions from here down.
			// StoneWallRoundLargeDoorLeft gives WithEntranceRight, while
			// StoneWallRoundLargeRoundDoorLeft gives WithEntranceRightOffset, and these are the
			// same targets the single-block keys for those two walls give.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeDoorLeft"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithEntranceRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeRoundDoorLeft"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithEntranceRightOffset");
			// The Both door definitions give the plural targets. The part is the door piece for
			// entrances and the left wooden gate piece for doors, matching the single-block keys
			// that name Both.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeDoorBoth"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoor"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithEntrances");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeRoundDoorBoth"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LargeRoundLeftWoodGate"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithDoors");
			// The offset door definitions follow the same pattern with offset pieces: the door
			// offset part gives WithEntrance...Offset targets, and the wooden gate offset part
			// gives WithDoor...Offset targets.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeDoorOffsetRight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorOffset"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithEntranceLeftOffset");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeRoundDoorOffsetRight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LargeRoundLeftWoodGateOffset"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithDoorLeftOffset");
			// The two Left offset definitions both use the plain StoneWallRoundLarge_1 part and
			// give the WithDoorRight and WithDoorRightOffset targets, the same as the single-block
			// keys with those names.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeDoorOffsetLeft"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithDoorRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeRoundDoorOffsetLeft"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithDoorRightOffset");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeDoorOffsetBoth"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeDoorOffset"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithEntrancesOffset");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeRoundDoorOffsetBoth"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LargeRoundLeftWoodGateOffset"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithDoorsOffset");
			// The window definitions pair Right with a StoneWallRoundLargeWindow part and Left
			// with the plain StoneWallRoundLarge_1 part. The sides still swap in the target, so
			// WindowRight gives WithWindowLeft.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeWindowRight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeWindow"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithWindowLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeWindowLeft"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithWindowRight");
			// The shutter definitions give the WithShutters targets. The Right and Both
			// definitions are paired with the WoodenRoundLargeRightShutters part, while the Left
			// definition uses the plain wall piece.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeWindowLeftWithShutters"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithShuttersRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeWindowRightWithShutters"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenRoundLargeRightShutters"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithShuttersLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeWindowBothWithShutters"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WoodenRoundLargeRightShutters"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithShutters");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeWindowBoth"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeWindow"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithWindows");
			// The large round battlement, the two large round ledge definitions and the large
			// round roof tile follow here. The two ledge definitions share the
			// StonePlatformRoundLargeMir_1 part, so the definition picks between the plain ledge
			// and the one with a battlement.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "BattlementStoneRoundLarge"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "BattlementStoneRoundLarge"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "BattlementStoneRoundLarge");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StonePlatformRoundLargeCenter"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePlatformRoundLargeMir_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneRoundLarge");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneBattlementRoundLargeCenter_1"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StonePlatformRoundLargeMir_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneRoundLargeWithBattlement");
			// This target subtype ends in Multiblock and is not the RoofTileRoundLarge id given by
			// the single-block RoofTileLargeRound_Main key, so the two tables resolve these roofs
			// to different ids.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "RoofTileRoundLarge"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "RoofTileLargeRoundMir_Main"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "RoofTileRoundLargeMultiblock");
			// Each of these definitions is paired with a part whose subtype is already a ledge
			// target, such as LedgeStone. The result is the matching WithBattlement ledge, so the
			// definition adds the battlement on top of the part.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneBattlementAdvancedStraightWithPlatform"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStone"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneWithBattlement");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneBattlementAdvancedCornerOutWithPlatform"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneCorner"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneCornerWithBattlement");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneBattlementCornerInWithPlatform"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "LedgeStoneCornerInner"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "LedgeStoneCornerInnerWithBattlement");
			// The sloped palisade definitions are paired with their Lower parts. Without Mir the
			// result is a Left target and with Mir it is a Right target, with Spiked or
			// WithBattlementSpiked added, the same as in the single-block table.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "PalisadeSlopeTop"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeTopLower"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "PalisadeSlopeSpikedLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "PalisadeSlopeMirTop"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeMirTopLower"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "PalisadeSlopeSpikedRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "PalisadeSlopeTopBattlement"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeTopBattlementLower"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "PalisadeSlopeWithBattlementSpikedLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "PalisadeSlopeMirTopBattlement"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeSlopeMirTopBattlementLower"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "PalisadeSlopeWithBattlementSpikedRight");
			// The large round palisade definitions are paired with their left pieces, and the part
			// name carries the top the same way the definition does: plain, Top or TopBattlement.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "PalisadeLargeRound"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeRoundLargeLeft"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "PalisadeRoundLarge");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "PalisadeLargeRoundTop"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeRoundLargeLeftTop"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "PalisadeRoundLargeSpiked");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "PalisadeLargeRoundTopBattlement"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "PalisadeRoundLargeLeftTopBattlement"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "PalisadeRoundLargeWithBattlementSpiked");
			// The walkway definitions are paired with a top, tip or left piece. The stairs without
			// Mir give StairsWoodSmallLeft, the Mir ones give Right, and the large round walkway
			// gives its WalkwayWood target.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "WalkWayStairs"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayStairsTop"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "StairsWoodSmallLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "WalkWayStairsMir"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayStairsTipMir"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "StairsWoodSmallRight");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "WalkWayLargeRound"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "WalkWayRoundLargeLeft"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WalkwayWoodRoundLarge");
			// The machicolation definitions are paired with their bottom pieces. CornerIn gives
			// the plain corner and CornerOut gives the inner corner, the same as the single-block
			// machicolation keys.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "MachicolationStraight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "MachicolationStraightBottom"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "MachicolationStone");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "Machicolation_RoundLarge"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Machicolation_Bottom_RoundLarge_Mir_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "MachicolationStoneRoundLarge");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "MachicolationRound"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Machicolation_Bottom_Round_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "MachicolationStoneRound");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "MachicolationCornerIn"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Machicolation_Bottom_CornerIn"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "MachicolationStoneCorner");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "MachicolationCornerOut"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "Machicolation_Bottom_CornerOut"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "MachicolationStoneCornerInner");
			// The arrow slit definitions close the table. The centre wall uses its _2 part, and
			// the large round walls use either the arrow slit piece or the plain wall piece.
			// ArrowSlitRight gives ArrowslitLeft and ArrowSlitLeft gives ArrowslitRight, the same
			// side swap as the window and door walls.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallArrowSlitCenter"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallArrowSlitCenter_2"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneWithArrowSlitCentered");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeArrowSlitRight"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeArrowSlit"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithArrowslitLeft");
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeArrowSlitLeft"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLarge_1"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithArrowslitRight");
			// Both sides of the wall are served by one StoneWallRoundLargeArrowSlit part under the
			// Both definition, and the result is the plural Arrowslits target with no side suffix.
			this.m_multiBlockReplacement[new MyMedievalSessionCompatHelper.MyMultiblockDefIdCompat(new MyDefinitionId(typeof(MyObjectBuilder_MultiBlockDefinition), "StoneWallRoundLargeArrowSlitBoth"), new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), "StoneWallRoundLargeArrowSlit"))] = new MyDefinitionId(typeof(MyObjectBuilder_Block), "WallStoneRoundLargeWithArrowslits");
		}
	}
}
