internal partial class Module1{
/// <summary>
/// Copies the elements of the block at p into the .NET array arrayPtr in row-major order, writing
/// Int32 values. The int at byte 8 holds the rank in bits 4-7 and a type code in bits 8-11. The
/// shape follows at byte 12 as one int per axis, and the data follows the shape. arrayPtr must have
/// rank dimensions that fit that shape, because SetValue is called with indices built from it.
/// </summary>
internal static unsafe void APLINTGFillArrayInt32(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
// The data starts after 12 header bytes plus 4 bytes per axis, so for rank 2 it begins at byte 20.
// In this method each plain element is read as a signed 16-bit value.
short *cp = (short *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
// Bound(p) sets how many elements the loop writes. When it is zero nothing is written.
li4 = Bound(p);
// The rank is a 4-bit field, so it ranges from 0 to 15 axes.
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
// The shape is copied so the carry step below can compare against it. The indices start at all
// zeros, which is the first element in row-major order.
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
int r;
{
for (li3 = 0;li3 < li4;li3++){
int w, i;
Pocket *f;
unchecked {
// The header is read again for each element, and its bits 8-11 choose how that element is read.
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
// For nested items, each element is a 4-byte pointer stored after the shape, so element li3 sits
// at byte 12 + (rank + li3) * 4. For rank 2 and li3 3 that is byte 32. cp is not moved in this
// case.
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
// PockToType converts the nested block toward the element type that GetArrayElementType derives
// from t and p. The result is stored as an object.
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0;
// For bit items, an element that IsInBounds rejects stays 0. Any nonzero value from nthint_val is
// stored as 1, so 5 becomes 1 and 0 stays 0.
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
arrayPtr.SetValue((object)r, indices);
break;
}
default:
 {
// For plain items, cp moves one 16-bit value per element, sign-extended to int, so -2 stays -2. cp
// only advances here, so it stays in step with li3 only when every element takes this case.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
// The last element needs no advance. li4 is unsigned, but when it is 0 the loop body never runs,
// so li4 - 1 is not evaluated then.
if (li3 < li4 - 1) {
ix = rank - 1;
// This is an odometer step. The last axis is bumped first, then the loop walks toward axis 0,
// carrying one left whenever an axis reaches its length and resetting that axis to 0. With shape 2
// by 3, [0,2] becomes [0,3] and then carries to [1,0].
indices[ix] = 1 + indices[ix];
// With rank 1 this loop does not run, so the single index just counts up. With shape [2,2,2],
// [0,1,1] goes to [0,1,2], then [0,2,0], then [1,0,0].
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk as the Int32 method but writes UInt32 values. Plain 16-bit items are read as
/// unsigned.
/// </summary>
internal static unsafe void APLINTGFillArrayUInt32(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
// Because the pointer is ushort, the value 65535 widens to 65535 rather than to -1.
ushort *cp = (ushort *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
uint r;
{
for (li3 = 0;li3 < li4;li3++){
uint w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
// The bit result is boxed as uint, so SetValue receives 0u or 1u.
arrayPtr.SetValue((object)r, indices);
break;
}
default:
 {
// The 16-bit value is zero-extended into the uint w.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk as the Int32 method but writes Int64 values from signed 16-bit plain items.
/// </summary>
internal static unsafe void APLINTGFillArrayInt64(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
short *cp = (short *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
System.Int64 r;
{
for (li3 = 0;li3 < li4;li3++){
System.Int64 w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
// The bit result is boxed as long, 0L or 1L.
r = 0L;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1L;
}
}
arrayPtr.SetValue((object)r, indices);
break;
}
default:
 {
// The short is sign-extended to long, so -1 stays -1.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but writes UInt64 values from unsigned 16-bit plain items.
/// </summary>
internal static unsafe void APLINTGFillArrayUInt64(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
ushort *cp = (ushort *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
System.UInt64 r;
{
for (li3 = 0;li3 < li4;li3++){
System.UInt64 w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
// The bit result is boxed as ulong, 0UL or 1UL.
r = 0UL;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1UL;
}
}
arrayPtr.SetValue((object)r, indices);
break;
}
default:
 {
// The ushort is zero-extended to ulong, so 65535 stays 65535.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but writes Double values. A 16-bit integer converts to double exactly.
/// </summary>
internal static unsafe void APLINTGFillArrayDouble(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
short *cp = (short *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
int r;
{
for (li3 = 0;li3 < li4;li3++){
double w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
// The int bit result is cast to double, so SetValue gets 0.0 or 1.0.
arrayPtr.SetValue((object)((double ) r), indices);
break;
}
default:
 {
// The short widens to double with no rounding, so -3 becomes -3.0.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but writes Single values. Every 16-bit integer fits a float exactly.
/// </summary>
internal static unsafe void APLINTGFillArraySingle(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
short *cp = (short *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
int r;
{
for (li3 = 0;li3 < li4;li3++){
float w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
// The bit result is cast to float, 0f or 1f.
arrayPtr.SetValue((object)((float ) r), indices);
break;
}
default:
 {
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but writes Decimal values. The 16-bit plain items convert to decimal exactly.
/// </summary>
internal static unsafe void APLINTGFillArrayDecimal(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
short *cp = (short *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
int r;
{
for (li3 = 0;li3 < li4;li3++){
System.Decimal w, ww;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
// The 0 or 1 chosen here is cast to decimal before it is stored.
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
{ww =(System.Decimal ) r;arrayPtr.SetValue((object)ww, indices);}
break;
}
default:
 {
// The short widens to decimal without rounding.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Same walk, storing Telsalin.Dec128 values, each built from an int.
/// </summary>
internal static unsafe void APLINTGFillArrayDec128(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
// Plain items in the Dec128 walk are also 16-bit signed values placed after the shape.
short *cp = (short *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
int r;
{
for (li3 = 0;li3 < li4;li3++){
Telsalin.Dec128 w, ww;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
// The bit result passes through the Dec128 int constructor, giving a Dec128 of 0 or 1.
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
{ww =new Telsalin.Dec128((int) r);arrayPtr.SetValue((object)ww, indices);}
break;
}
default:
 {
// The 16-bit value is widened to int and then passed to the Dec128 constructor, and cp advances by
// 2 bytes.
w = new Telsalin.Dec128((int) *cp++);
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk as the 16-bit methods, but here each plain element is a 32-bit signed int
/// written as Int32 with no widening.
/// </summary>
internal static unsafe void APLLONGFillArrayInt32(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
// Because cp is an int pointer, it advances 4 bytes per plain element. For rank 1 the data begins
// at byte 16.
int *cp = (int *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
int r;
{
for (li3 = 0;li3 < li4;li3++){
int w, i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
// The nested pointer slots use the same offset formula as in the 16-bit methods. Their position
// does not depend on the plain item width.
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
arrayPtr.SetValue((object)r, indices);
break;
}
default:
 {
// The 32-bit value is copied as it is into w.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but reads 32-bit unsigned plain items and writes UInt32 values.
/// </summary>
internal static unsafe void APLLONGFillArrayUInt32(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
uint *cp = (uint *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
uint r;
{
for (li3 = 0;li3 < li4;li3++){
uint w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
arrayPtr.SetValue((object)r, indices);
break;
}
default:
 {
// The uint pointer reads the raw 32 bits, so 4294967295 stays positive.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but widens 32-bit signed plain items to Int64.
/// </summary>
internal static unsafe void APLLONGFillArrayInt64(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
int *cp = (int *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
System.Int64 r;
{
for (li3 = 0;li3 < li4;li3++){
System.Int64 w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0L;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1L;
}
}
arrayPtr.SetValue((object)r, indices);
break;
}
default:
 {
// The int is sign-extended, so -7 becomes -7L.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but widens 32-bit unsigned plain items to UInt64.
/// </summary>
internal static unsafe void APLLONGFillArrayUInt64(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
uint *cp = (uint *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
System.UInt64 r;
{
for (li3 = 0;li3 < li4;li3++){
System.UInt64 w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0UL;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1UL;
}
}
arrayPtr.SetValue((object)r, indices);
break;
}
default:
 {
// The uint is zero-extended to ulong, so 4294967295 keeps its value.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but writes Double values. Every 32-bit int converts to double exactly.
/// </summary>
internal static unsafe void APLLONGFillArrayDouble(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
int *cp = (int *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
int r;
{
for (li3 = 0;li3 < li4;li3++){
double w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
arrayPtr.SetValue((object)((double ) r), indices);
break;
}
default:
 {
// The int widens to double exactly, so 2147483647 stays 2147483647.0.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
/// <summary>
/// Does the same walk but writes Single values from 32-bit signed plain items.
/// </summary>
internal static unsafe void APLLONGFillArraySingle(sTelsalinInterfaces *sdyalog, Pocket *p, System.Type t, System.Array arrayPtr) {
int[] indices;
int[] shape;
int dd1;
int ix;
int rank;
uint li3, li4, hdr;
int *pp1;
int *cp = (int *)((*(int *)((byte *)p + 8) >> 4 & 15) * 4 + (byte *)p + 12);
li4 = Bound(p);
rank = *(int *)((byte *)p + 8) >> 4 & 15;
indices = new int[rank];
shape = new int[rank];
pp1 = (int *)((byte *)p + 12);
for (dd1 = 0;dd1 < rank;dd1++){
shape[dd1] = pp1[dd1];
indices[dd1] = 0;
}
int r;
{
for (li3 = 0;li3 < li4;li3++){
float w;
int i;
Pocket *f;
unchecked {
hdr = (uint)*(int *)((byte *)p + 8);
switch((hdr >> 8) & 0xf) {
case 6:
 {
f = (Pocket *)*(int *)((byte *)p + 12 + (int)(((hdr >> 4 & 15) + li3) * 4));
arrayPtr.SetValue(PockToType(sdyalog, f, -1, GetArrayElementType(t, p)), indices);
break;
}
case 1:
 {
r = 0;
if (IsInBounds(p, li3))
{
i = nthint_val(p, li3);
if (0 != i)
{
r = 1;
}
}
arrayPtr.SetValue((object)((float ) r), indices);
break;
}
default:
 {
// Converting an int to float rounds once the magnitude exceeds 2^24, so 16777217 is stored as
// 16777216.
w = *cp++;
arrayPtr.SetValue((object)w, indices);
break;
}
}
}
// The same guarded odometer step advances the indices for every element except the last.
if (li3 < li4 - 1) {
ix = rank - 1;
indices[ix] = 1 + indices[ix];
for (dd1 = ix - 1;dd1 >= 0;dd1--){
if (indices[ix] >= shape[ix]) {indices[dd1] = 1 + indices[dd1];indices[ix] = 0;}
ix = ix - 1;
}
}
}
}
}
}
