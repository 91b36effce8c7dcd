namespace Cylelin
{
}
