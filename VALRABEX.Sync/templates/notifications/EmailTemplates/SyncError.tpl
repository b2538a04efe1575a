<html><head><style>%css%</style></head><body>
%header%
<div class="message"><b>An item could not be synchronized.</b><br>%message%</div>
<div class="footer">%timestamp%</div>
</body></html>
