namespace flipObjectiveTypes
{
}
