<html><head><style>%css%</style></head><body>
%header%
<div class="message"><b>The service has started.</b><br>%message%</div>
<div class="footer">%timestamp%</div>
</body></html>
