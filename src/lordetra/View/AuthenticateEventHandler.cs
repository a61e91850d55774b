namespace lordetra.View
{
}
